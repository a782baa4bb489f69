<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PerformanceWeb.aspx.cs" Inherits="WebSite.Admin.report.PerformanceWeb" MasterPageFile="~/admin/AdminMP.Master" Title="Performance des magasins et du web" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Performance des magasins et du web</h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <table id="performance">
        <thead><tr><th>Magasin</th><th>Ventes en magasin</th><th>Ventes en ligne</th><th>Par mode (magasin)</th><th>Par mode (en ligne)</th><th>Frais de livraison</th><th>Articles</th><th>Factures</th><th>Factures expédiées</th><th>Note moyenne</th><th>Heures</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        var names = {};
        _DeliveryOptions.forEach(function (d) { names[d.Name] = d.Text; });
        function perOption(o) { return Object.keys(o || {}).map(function (k) { return (names[k] || k) + ' : ' + o[k]; }).join(', '); }
        _PerformanceWebData.PerformanceWebPerStore.forEach(function (s) {
            var tr = document.querySelector('#performance tbody').insertRow();
            tr.id = 'store' + s.IdStore;
            [s.StoreName, s.SalesInStore, s.SalesOnline, perOption(s.SalesInStorePerDeliveryOption), perOption(s.SalesOnlinePerDeliveryOption),
             s.ShippingFees, s.NbItemsSold, s.NbInvoices, s.NbInvoiceShipped, s.RatioDay, s.NbHours].forEach(function (v) { tr.insertCell().textContent = v; });
        });
        if (_ReservationDatePlanned) document.getElementById('performance').title = 'Réservations à date planifiée';
    </script>
</asp:Content>
