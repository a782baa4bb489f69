<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SalesByBrandSummary.aspx.cs" Inherits="WebSite.Admin.SalesByBrandSummary" MasterPageFile="~/admin/AdminMP.Master" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1><%: Page.Title %></h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <asp:DropDownList ID="lstStore" runat="server" onchange="var q = new URLSearchParams(location.search); q.set('store', this.value); location.search = q.toString();" />
    <table id="rows">
        <thead><tr><th>Marque ou fournisseur</th><th>Qté en inventaire</th><th>Valeur inventaire</th><th>Qté vendue</th><th>Coût vendu</th><th>Vente</th><th>Qté reçue</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        fetch('/Api/SalesByBrandSummary' + location.search, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (rows) {
            rows.forEach(function (row) {
                var tr = document.querySelector('#rows tbody').insertRow();
                ['Name', 'InventoryQty', 'InventoryValue', 'SoldQty', 'SoldCost', 'SoldPrice', 'RestockQty'].forEach(function (k) { tr.insertCell().textContent = row[k] == null ? '' : row[k]; });
            });
        });
    </script>
</asp:Content>
