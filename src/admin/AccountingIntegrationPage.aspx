<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AccountingIntegrationPage.aspx.cs" Inherits="WebSite.Admin.AccountingIntegrationPage" MasterPageFile="~/admin/AdminMP.Master" Title="Intégration comptable" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Intégration comptable</h1>
    <h3>Comptes</h3>
    <table id="accounts"></table>
    <h3>Taxes</h3>
    <table id="taxes"><tr><th>Code</th><th>Taxe</th><th>Portée</th><th>Compte</th></tr></table>
    <h3>Modes de paiement</h3>
    <table id="payments"><tr><th>Mode</th><th>Compte</th><th>Groupe</th><th>Écriture par facture</th></tr></table>
    <h3>Départements</h3>
    <table id="categories"><tr><th>Département</th><th>Compte</th></tr></table>
    <script>
        function row(table, values) {
            var tr = document.getElementById(table).insertRow();
            values.forEach(function (v) { tr.insertCell().textContent = v === null || v === undefined ? '' : v; });
        }
        var s = _accountingSettings, scopes = ['Ventes', 'Achats', 'Taxe 1', 'Taxe 2'];
        ['Platform', 'AccountSales', 'AccountSalesOnline', 'AccountGiftCard', 'AccountGiftCardAjustement', 'AccountSecurityDeposit', 'AccountPreparationFee',
         'AccountShipping', 'AccountTPS', 'AccountTVQ', 'TaxesByProvinces', 'SalesByDepartement'].forEach(function (k) { row('accounts', [k, s[k]]); });
        (s.AccountByTaxCode || []).forEach(function (t) { row('taxes', [t.TaxCode, t.Title, scopes[t.Scope], t.Account]); });
        _paymentMethodNames.forEach(function (m) {
            var map = (s.Paiements || []).filter(function (p) { return p.Method === m.Id; })[0] || {};
            row('payments', [m.Name, map.Account, map.Group, map.SeparateEntry ? 'oui' : '']);
        });
        _categoriesName.forEach(function (c) {
            var map = (s.AccountByCategories || []).filter(function (a) { return a.IdCategory === c.Id; })[0] || {};
            row('categories', [c.Title, map.Account]);
        });
    </script>
</asp:Content>
