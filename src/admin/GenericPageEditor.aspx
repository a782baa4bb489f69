<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GenericPageEditor.aspx.cs" Inherits="WebSite.Admin.GenericPageEditor" MasterPageFile="~/admin/AdminMP.Master" Title="Pages" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Pages</h1>
    <ul id="pages"></ul>
    <asp:Button ID="cmdAddNew" runat="server" Text="Nouvelle page" OnClick="cmdAddNew_Click" />
    <div id="page"></div>
    <script>
        _pages.forEach(function (p) {
            var a = document.getElementById('pages').appendChild(document.createElement('li')).appendChild(document.createElement('a'));
            a.href = 'GenericPageEditor.aspx?id=' + p.Id; a.textContent = '#' + p.Id + ' ' + ((p.Title && p.Title.Fr) || '(sans titre)');
        });
        if (_genericPage) {
            var div = document.getElementById('page');
            div.appendChild(document.createElement('h2')).textContent = 'Page #' + _genericPage.Id + ((_genericPage.Title && _genericPage.Title.Fr) ? ' : ' + _genericPage.Title.Fr : '');
            div.appendChild(document.createElement('p')).textContent = 'Adresse : ' + ((_genericPage.Path && _genericPage.Path.Fr) || '') + (_genericPage.Visible ? '' : ' (cachée)');
            div.appendChild(document.createElement('div')).innerHTML = (_genericPage.Content && _genericPage.Content.Fr) || '';
        }
    </script>
</asp:Content>
