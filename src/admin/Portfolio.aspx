<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Portfolio.aspx.cs" Inherits="WebSite.Admin.PortfolioPage" MasterPageFile="~/admin/AdminMP.Master" Title="Portfolio" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Portfolio</h1>
    <ul id="portfolios"></ul>
    <div id="portfolio"></div>
    <script>
        _portfolios.forEach(function (p) {
            var a = document.getElementById('portfolios').appendChild(document.createElement('li')).appendChild(document.createElement('a'));
            a.href = 'Portfolio.aspx?id=' + p.Id; a.textContent = '#' + p.Id + ' ' + ((p.Title && p.Title.Fr) || '(sans titre)');
        });
        if (typeof _portfolio !== 'undefined') {
            var div = document.getElementById('portfolio');
            div.appendChild(document.createElement('h2')).textContent = 'Portfolio #' + _portfolio.Id + ((_portfolio.Title && _portfolio.Title.Fr) ? ' : ' + _portfolio.Title.Fr : '');
            var ul = div.appendChild(document.createElement('ul'));
            (_portfolio.Projects || []).forEach(function (pr) { ul.appendChild(document.createElement('li')).textContent = (pr.Title && pr.Title.Fr) || ''; });
        }
    </script>
</asp:Content>
