<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ProductsReceivedFromSupplierPage.aspx.cs" Inherits="WebSite.Admin.ProductsReceivedFromSupplierPage" MasterPageFile="~/admin/AdminMP.Master" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1><%: Page.Title %></h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" FilterByBrand="true" />
    <table id="rows">
        <thead><tr><th>Code</th><th>Produit</th><th>Marque</th><th>Qté reçue</th><th>Total</th><th>Coût</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        fetch('/Api/ProductsReceivedFromSupplier' + location.search, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (rows) {
            rows.forEach(function (row) {
                var tr = document.querySelector('#rows tbody').insertRow();
                ['Code', 'Title', 'Brand', 'QtyReceived', 'Total', 'Cost'].forEach(function (k) { tr.insertCell().textContent = row[k] == null ? '' : row[k]; });
            });
        });
    </script>
</asp:Content>
