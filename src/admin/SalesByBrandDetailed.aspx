<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SalesByBrandDetailed.aspx.cs" Inherits="WebSite.Admin.SalesByBrandDetailed" MasterPageFile="~/admin/AdminMP.Master" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1><%: Page.Title %></h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" FilterByBrand="true" />
    <asp:DropDownList ID="lstStore" runat="server" onchange="var q = new URLSearchParams(location.search); q.set('store', this.value); location.search = q.toString();" />
    <table id="rows">
        <thead><tr><th>Code</th><th>Produit</th><th>Marque</th><th>Inventaire</th><th>Valeur inventaire</th><th>Qté vendue</th><th>Vente</th><th class="tax1"></th><th class="tax2"></th><th>Coût</th><th>Qté reçue</th></tr></thead>
        <tbody></tbody>
    </table>
    <%= Pos.Shared.Translation.Render(Page) %>
    <script>
        document.querySelector('#rows .tax1').textContent = _texts.Tax1;
        document.querySelector('#rows .tax2').textContent = _texts.Tax2;
        fetch('/Api/SalesByBrand' + location.search, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (rows) {
            rows.forEach(function (row) {
                var tr = document.querySelector('#rows tbody').insertRow();
                ['Code', 'Title', 'Brand', 'Inventory', 'InventoryValue', 'QtySold', 'AmtSold', 'Tax1', 'Tax2', 'Cost', 'QtyReceived'].forEach(function (k) { tr.insertCell().textContent = row[k] == null ? '' : row[k]; });
            });
        });
    </script>
</asp:Content>
