<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SalesByCategoryDetailed.aspx.cs" Inherits="WebSite.Admin.SalesByCategoryDetailed" MasterPageFile="~/admin/AdminMP.Master" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1><%: Page.Title %></h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" FilterByCategory="true" FilterByBrand="true" />
    <asp:DropDownList ID="lstStore" runat="server" onchange="setQuery('store', this.value)" />
    <label>Attribut <select id="lstAttrib" onchange="setQuery('attrib', this.value)"><option value="0"></option></select></label>
    <label><input type="checkbox" id="chkGroup" onchange="var q = new URLSearchParams(location.search); q.delete('group'); location.search = q.toString() + (this.checked ? '&group' : '');" /> Regrouper par modèle</label>
    <table id="rows">
        <thead><tr><th>Code</th><th>Produit</th><th>Marque</th><th>Inventaire</th><th>Valeur inventaire</th><th>Qté vendue</th><th>Vente</th><th>Coût</th><th>Qté reçue</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        function setQuery(key, value) { var q = new URLSearchParams(location.search); q.set(key, value); location.search = q.toString(); }
        var query = new URLSearchParams(location.search);
        document.getElementById('chkGroup').checked = query.has('group');
        _customFields.forEach(function (a) {
            var o = new Option(a.Title, a.Id, false, String(a.Id) === query.get('attrib'));
            document.getElementById('lstAttrib').add(o);
        });
        fetch('/Api/SalesByCategory' + location.search, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (rows) {
            rows.forEach(function (row) {
                var tr = document.querySelector('#rows tbody').insertRow();
                ['Code', 'Title', 'Brand', 'Inventory', 'InventoryValue', 'QtySold', 'AmtSold', 'Cost', 'QtyReceived'].forEach(function (k) { tr.insertCell().textContent = row[k] == null ? '' : row[k]; });
            });
        });
    </script>
</asp:Content>
