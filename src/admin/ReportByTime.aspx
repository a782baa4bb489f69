<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportByTime.aspx.cs" Inherits="WebSite.Admin.ReportByTime" MasterPageFile="~/admin/AdminMP.Master" Title="Ventes par heure" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Clients et ventes par demi-heure</h1>
    <uc:DateRangePicker ID="ucDateRangePicker1" runat="server" FilterByCategory="true" />
    <asp:DropDownList ID="lstStore" runat="server" onchange="setQuery('store', this.value)" />
    <asp:RadioButton ID="radSalesPerHours" runat="server" GroupName="view" Text="Moyenne par semaine" onclick="setQuery('viewTotal', 'false')" />
    <asp:RadioButton ID="radSalesTotal" runat="server" GroupName="view" Text="Total" onclick="setQuery('viewTotal', 'true')" />
    <script>
        function setQuery(key, value) { var q = new URLSearchParams(location.search); q.set(key, value); location.search = q.toString(); }
        // Draws the charts the page writes as plain tables of their rows.
        var google = {
            charts: { setOnLoadCallback: function (draw) { document.addEventListener('DOMContentLoaded', draw); }, Bar: Chart },
            visualization: {
                arrayToDataTable: function (rows) { return { rows: rows, getNumberOfRows: function () { return rows.length - 1; } }; },
                NumberFormat: function () { this.format = function () { }; },
                BarChart: Chart
            }
        };
        function Chart(element) {
            this.draw = function (data) {
                var table = element.appendChild(document.createElement('table'));
                data.rows.forEach(function (row) { var tr = table.insertRow(); row.forEach(function (v) { tr.insertCell().textContent = v; }); });
            };
        }
    </script>
    <%= Result %>
</asp:Content>
