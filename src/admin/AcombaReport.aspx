<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AcombaReport.aspx.cs" Inherits="WebSite.Admin.Acomba" MasterPageFile="~/admin/AdminMP.Master" Title="Journal comptable" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Journal comptable</h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <p>
        <label><input type="checkbox" id="GroupSameAccount" onchange="journalOption(this)" /> Regrouper les ventes d'un même compte</label>
        <label><input type="checkbox" id="oneEntry" onchange="journalOption(this)" /> Une seule écriture par magasin pour la période</label>
        <a href="/admin/AccountingIntegrationPage.aspx">Configuration des comptes</a>
    </p>
    <div id="journal"></div>
    <script>
        var query = new URLSearchParams(location.search);
        ['GroupSameAccount', 'oneEntry'].forEach(function (k) { document.getElementById(k).checked = query.get(k) === 'true'; });
        function journalOption(box) { query.set(box.id, box.checked ? 'true' : 'false'); location.search = query.toString(); }
        _reports.forEach(function (report) {
            var h = document.createElement('h3');
            h.textContent = report.Identifier;
            var table = document.createElement('table');
            table.className = 'entries';
            table.insertRow().innerHTML = '<th>Compte</th><th>Débit</th><th>Crédit</th><th>Description</th>';
            var debit = 0, credit = 0;
            report.Entries.forEach(function (e) {
                var tr = table.insertRow();
                [e.AccountName, e.Debit, e.Credit, e.Description].forEach(function (v) { tr.insertCell().textContent = v === null ? '' : v; });
                debit += e.Debit; credit += e.Credit;
            });
            var total = table.insertRow();
            ['Total', debit.toFixed(2), credit.toFixed(2), ''].forEach(function (v) { total.insertCell().textContent = v; });
            document.getElementById('journal').appendChild(h);
            document.getElementById('journal').appendChild(table);
        });
    </script>
</asp:Content>
