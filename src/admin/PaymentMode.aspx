<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PaymentMode.aspx.cs" Inherits="WebSite.Admin.PaymentMode" MasterPageFile="~/admin/AdminMP.Master" Title="Ventes par mode de paiement" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Ventes par mode de paiement</h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <table id="methods">
        <thead><tr><th>Mode</th><th>Ventes</th><th>TPS</th><th>TVQ</th><th>Transport</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        _SummaryByPaymentMethod.forEach(function (m) {
            var tr = document.querySelector('#methods tbody').insertRow();
            [m.Name, m.TotalSales.toFixed(2), m.Tax1.toFixed(2), m.Tax2.toFixed(2), m.Transport.toFixed(2)].forEach(function (v) { tr.insertCell().textContent = v; });
        });
    </script>
</asp:Content>
