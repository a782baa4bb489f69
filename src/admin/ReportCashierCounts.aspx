<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportCashierCounts.aspx.cs" Inherits="WebSite.Admin.ReportCashierCounts" MasterPageFile="~/admin/AdminMP.Master" Title="Fermetures de caisse" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Fermetures de caisse</h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <asp:DropDownList ID="lstStore" runat="server" onchange="var q = new URLSearchParams(location.search); q.set('store', this.value); location.search = q.toString();" />
    <table id="counts">
        <thead><tr><th>Date</th><th>Magasin</th><th>Caisse</th><th>Écart</th><th>Dépôt</th><th>Autres paiements comptés</th><th>Autres paiements calculés</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        var store = new URLSearchParams(location.search).get('store');
        var names = {};
        (typeof _stores !== 'undefined' ? _stores : []).forEach(function (s) { names[s.Id] = s.Name; });
        _cashierCounts.filter(function (c) { return !store || store === '0' || String(c.IdStore) === store; }).forEach(function (c) {
            var tr = document.querySelector('#counts tbody').insertRow();
            [c.Date, names[c.IdStore] || c.IdStore, c.IdPos, c.Unbalance, c.Depot, JSON.stringify(c.OtherPaymentsCounted || {}), JSON.stringify(c.OtherPaymentsComputed || {})]
                .forEach(function (v) { tr.insertCell().textContent = v; });
        });
    </script>
</asp:Content>
