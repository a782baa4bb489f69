<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SalesDetails.aspx.cs" Inherits="WebSite.Admin.SalesDetails" MasterPageFile="~/admin/AdminMP.Master" Title="Détail des ventes" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Détail des ventes</h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <table id="lines">
        <thead><tr><th>Transaction</th><th>Date</th><th>Magasin</th><th>Client</th><th>Employé</th><th>Code</th><th>Produit</th><th>Qté</th><th>Prix</th><th>Rabais</th><th>Sous-total</th><th>Taxes</th><th>Web</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        fetch(_urlQuery + location.search, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (data) {
            data.aaData.forEach(function (row) {
                var tr = document.querySelector('#lines tbody').insertRow();
                row.forEach(function (v, i) { tr.insertCell().textContent = i === 1 ? new Date(v * 1000).toLocaleString() : i === 12 ? (v ? 'oui' : '') : v; });
            });
        });
    </script>
</asp:Content>
