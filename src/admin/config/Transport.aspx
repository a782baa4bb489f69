<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Transport.aspx.cs" Inherits="WebSite.Admin.config.Transport" MasterPageFile="~/admin/AdminMP.Master" Title="Transport" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Transport</h1>
    <table>
        <thead><tr><th>#</th><th>Expédition</th><th>Livraison locale</th></tr></thead>
        <tbody id="schedules"></tbody>
    </table>
    <p id="dropLocations"></p>
    <h2>Catégories</h2>
    <ul id="categories"></ul>
    <h2>Groupes</h2>
    <ul id="groups"></ul>
    <script>
        _transportSchedules.forEach(function (t, i) {
            var tr = document.getElementById('schedules').insertRow();
            tr.insertCell().textContent = i + 1;
            tr.insertCell().textContent = t.ShippedCanBe ? 'oui' : 'non';
            tr.insertCell().textContent = t.CanShippedLocal ? 'oui' : 'non';
        });
        document.getElementById('dropLocations').textContent = _hasDropLocations ? 'Points de livraison : oui' : 'Points de livraison : non';
        _categories.forEach(function (c) { document.getElementById('categories').appendChild(document.createElement('li')).textContent = c.Title; });
        _groups.forEach(function (g) { document.getElementById('groups').appendChild(document.createElement('li')).textContent = g.v; });
    </script>
</asp:Content>
