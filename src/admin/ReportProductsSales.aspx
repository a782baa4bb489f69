<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportProductsSales.aspx.cs" Inherits="WebSite.Admin.ReportProductsSales" MasterPageFile="~/admin/AdminMP.Master" Title="Ventes des produits choisis" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Ventes des produits choisis</h1>
    <p>Codes des produits, un par ligne :</p>
    <asp:TextBox ID="txtCodes" runat="server" TextMode="MultiLine" Rows="6" Columns="30" />
    <asp:Button ID="cmdSave" runat="server" Text="Enregistrer" OnClick="cmdSave_Click" />
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <table id="products">
        <thead><tr><th>Code</th><th>Produit</th><%= StoresHeader %></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        function FormatPropAmount(source, type, val, index) { return Number(source[index]).toFixed(2); }
        var columnDefs = [{ aTargets: [0] }, { aTargets: [1] }, { aTargets: [2] }, { aTargets: [3] }<%= StoresDataColumnRender %>];
        fetch('/admin/AjaxProductsSales.ashx' + location.search, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (data) {
            data.aaData.forEach(function (row) {
                var tr = document.querySelector('#products tbody').insertRow();
                row.forEach(function (v, i) {
                    var def = columnDefs.filter(function (d) { return d.aTargets[0] === i && d.mData; })[0];
                    tr.insertCell().textContent = def ? def.mData(row, 'display', v) : v;
                });
            });
        });
    </script>
</asp:Content>
