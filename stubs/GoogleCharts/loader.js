// Stand-in for Google Charts (its loader, https://www.gstatic.com/charts/loader.js), a renderer that
// can't be had here: the members that the charts of admin/ReportByTime.aspx and admin/ReportByAttrib.aspx
// call, drawing each chart as a plain table of its rows. nginx serves it at /stubs/GoogleCharts/loader.js.
var google = (function () {
    function Chart(element) {
        this.draw = function (data) {
            var table = element.appendChild(document.createElement('table'));
            data.rows.forEach(function (row) { var tr = table.insertRow(); row.forEach(function (v) { tr.insertCell().textContent = v; }); });
        };
    }
    return {
        charts: { setOnLoadCallback: function (draw) { document.addEventListener('DOMContentLoaded', draw); }, Bar: Chart },
        visualization: {
            arrayToDataTable: function (rows) { return { rows: rows, getNumberOfRows: function () { return rows.length - 1; } }; },
            NumberFormat: function () { this.format = function () { }; },
            BarChart: Chart
        }
    };
})();
