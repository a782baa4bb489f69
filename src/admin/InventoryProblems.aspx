<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="InventoryProblems.aspx.cs" Inherits="WebSite.Admin.InventoryProblems" MasterPageFile="~/admin/AdminMP.Master" Title="Historique d'inventaire" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Historique d'inventaire</h1>
    <p><label>Produit # <input id="idProduct" type="number" value="<%: Request.QueryString["id"] ?? Request.QueryString["fix"] %>" /></label>
        <button type="button" onclick="location.search = '?id=' + document.getElementById('idProduct').value">Vérifier</button></p>
    <%= ComputeProblem() %>
    <script>
        function fix(idOrderLine, expected) {
            fetch('/admin/api/fix-inventory-invoice?idOrderLine=' + idOrderLine + '&invBefore=' + expected, { credentials: 'same-origin' })
                .then(function (r) { return r.json(); }).then(function (ok) { if (ok) location.reload(); });
        }
    </script>
</asp:Content>
