<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ConfigureHomePage.aspx.cs" Inherits="WebSite.Admin.ConfigureHomePage" MasterPageFile="~/admin/AdminMP.Master" Title="Page d'accueil" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Page d'accueil</h1>
    <p>Bannières pleine largeur : <span id="fullWidth"></span></p>
    <h2>Modules</h2>
    <table>
        <thead><tr><th>Module</th><th>Actif</th><th>Titre</th><th></th></tr></thead>
        <tbody id="modules"></tbody>
    </table>
    <h2>Bannières</h2>
    <pre id="banners"></pre>
    <script>
        document.getElementById('fullWidth').textContent = _BannerFullWidthTag ? 'oui' : 'non';
        ((typeof homepageSettings !== 'undefined' && homepageSettings.Modules) || []).forEach(function (m) {
            var tr = document.getElementById('modules').insertRow();
            tr.insertCell().textContent = m.Name;
            tr.insertCell().textContent = m.Enable ? 'oui' : 'non';
            tr.insertCell().textContent = m.Title ? (m.Title.Fr || '') : '';
            var a = tr.insertCell().appendChild(document.createElement('a'));
            a.href = '/admin/HomePageMessageEditor.aspx?id=' + encodeURIComponent(m.Name); a.textContent = 'Message';
        });
        document.getElementById('banners').textContent = _homepageBanners || '';
    </script>
</asp:Content>
