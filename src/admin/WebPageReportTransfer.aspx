<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebPageReportTransfer.aspx.cs" Inherits="WebSite.Admin.PageReportTransfer" MasterPageFile="~/admin/AdminMP.Master" Title="Transferts entre magasins" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1 id="lblTitle" runat="server">Transferts</h1>
    <uc:DateRangePicker ID="ucDateRangePicker1" runat="server" />
    <table id="transfers">
        <thead><tr><th>#</th><th>Date</th><th>Qté</th><th>Coût matériel</th><th>Coût transport</th><th>Coût main-d'œuvre</th><th>Coût unitaire</th><th>Coût total</th><th>Taxe 1</th><th>Taxe 2</th><th>Coût avec taxes</th><th>Code</th><th>Taxe</th><th>Catégorie</th><th>Titre</th><th>Marque</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        fetch('/admin/ReportTransfer.axd' + location.search, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (data) {
            data.aaData.forEach(function (row) {
                var tr = document.querySelector('#transfers tbody').insertRow();
                row.forEach(function (v) { tr.insertCell().textContent = v === null ? '' : v; });
            });
        });
    </script>
</asp:Content>
