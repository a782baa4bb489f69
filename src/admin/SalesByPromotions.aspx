<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SalesByPromotions.aspx.cs" Inherits="WebSite.Admin.SalesByPromotions" MasterPageFile="~/admin/AdminMP.Master" Title="Ventes par code promotionnel" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Ventes par code promotionnel</h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <p><a id="lnkDownload" runat="server">Télécharger</a></p>
    <table id="promotions">
        <thead><tr><th>Code</th><th>Ventes</th><th>Articles</th><th>Ventes directes</th><th>Rabais</th><th>% rabais</th><th>Coût</th><th>Profit</th><th>Ventes indirectes</th><th></th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        _promotions.forEach(function (p) {
            var tr = document.querySelector('#promotions tbody').insertRow();
            [p.PromotionName, p.NbSales, p.NbItems, p.DirectSales, p.RebateGiven, p.RebatePercentage, p.Cost, p.Profit, p.IndirectSales].forEach(function (v) { tr.insertCell().textContent = v; });
            var a = tr.insertCell().appendChild(document.createElement('a'));
            a.href = p.Url;
            a.textContent = 'Télécharger';
        });
    </script>
</asp:Content>
