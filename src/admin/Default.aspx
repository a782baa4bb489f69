<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DefaultAdmin.aspx.cs" Inherits="WebSite.Admin.DefaultAdminPage" MasterPageFile="~/admin/AdminMP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Administration</h1>
    <div class="links">
        <a href="/admin/Settings.aspx">Configuration</a>
        <a href="/admin/config/Magasin.aspx">Magasins</a>
        <a href="/admin/SalesList.aspx">Ventes</a>
        <a href="/admin/Security.aspx">Postes autorisés</a>
        <a id="lnkReportPerformance" runat="server" href="/admin/report/PerformanceWeb.aspx">Performance du site web</a>
        <a id="lnkPortfolio" runat="server" href="/admin/Portfolio.aspx">Portfolio</a>
        <a id="lnkQB" runat="server" href="/admin/AccountingIntegrationPage.aspx">Comptabilité QuickBooks</a>
        <a id="lnkAcomba" runat="server" href="/admin/AcombaReport.aspx">Comptabilité Acomba</a>
        <a id="lnkSage" runat="server" href="/admin/AccountingIntegrationPage.aspx">Comptabilité Sage 50</a>
        <a id="lblAvantage" runat="server" href="/admin/import/ImportAvantage.aspx">Importation Avantage</a>
    </div>
    <div id="divInternal" runat="server">
        <h2>Interne</h2>
        <div class="links">
            <a href="/admin/InternalSettings.aspx">Paramètres internes</a>
            <a href="/admin/Patch.aspx">Mise à jour</a>
            <a href="/admin/Versions.aspx">Versions</a>
            <a href="/admin/MemoryStats.aspx">Mémoire</a>
        </div>
    </div>
    <div id="currentlyOnline" hidden>
        <h2>Employés en ligne</h2>
        <pre></pre>
    </div>
    <script>
        document.addEventListener('DOMContentLoaded', function () {
            if (typeof _currentlyOnline === 'undefined') return;
            var div = document.getElementById('currentlyOnline');
            div.querySelector('pre').textContent = JSON.stringify(_currentlyOnline, null, 2);
            div.hidden = false;
        });
    </script>
</asp:Content>
