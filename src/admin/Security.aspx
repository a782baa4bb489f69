<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Security.aspx.cs" Inherits="WebSite.Admin.Security" MasterPageFile="~/admin/AdminMP.Master" Title="Postes autorisés" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Postes autorisés</h1>
    <p>Cocher ou décocher la case d'un poste change son autorisation.</p>
    <table>
        <thead><tr><th>Autorisé</th><th>Poste</th><th>Caisse</th><th>Dernière mise à jour</th><th>Création</th><th>Dernière IP</th></tr></thead>
        <tbody id="computers"></tbody>
    </table>
    <script>
        fetch('/admin/AjaxComputers.ashx', { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (data) {
            (data.aaData || []).forEach(function (row) {
                var tr = document.getElementById('computers').insertRow();
                row.forEach(function (cell, i) {
                    var td = tr.insertCell();
                    if (i === 0) td.innerHTML = cell; else td.textContent = cell;
                });
            });
        });
    </script>
</asp:Content>
