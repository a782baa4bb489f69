<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SalesStats.aspx.cs" Inherits="WebSite.Admin.SalesStatsPage" MasterPageFile="~/admin/AdminMP.Master" Title="Statistiques de ventes" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Ventes nettes</h1>
    <h2>Par jour</h2><table id="chartDay"></table>
    <h2>Par semaine</h2><table id="chartWeek"></table>
    <h2>Par mois</h2><table id="chartMonth"></table>
    <h2>Par année</h2><table id="chartYear"></table>
    <script>
        function drawTable(id, rows) {
            var table = document.getElementById(id);
            rows.forEach(function (row, i) {
                var tr = table.insertRow();
                row.forEach(function (v) { var cell = document.createElement(i === 0 ? 'th' : 'td'); cell.textContent = v; tr.appendChild(cell); });
            });
        }
        drawTable('chartDay', [<%= ChartDataDay %>]);
        drawTable('chartWeek', [<%= ChartDataWeek %>]);
        drawTable('chartMonth', [<%= ChartDataMonth %>]);
        drawTable('chartYear', [<%= ChartDataYear %>]);
    </script>
</asp:Content>
