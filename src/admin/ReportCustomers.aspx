<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportCustomers.aspx.cs" Inherits="WebSite.Admin.ReportCustomers" MasterPageFile="~/admin/AdminMP.Master" Title="Rapport des clients" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Rapport des clients</h1>
    <p id="filter"></p>
    <p id="points"></p>
    <script>
        if (typeof _filterProduct !== 'undefined') document.getElementById('filter').textContent = 'Produits : ' + _filterProduct;
        document.getElementById('points').textContent = _IsPointEnable ? 'Points de fidélité actifs' : 'Points de fidélité inactifs';
    </script>
</asp:Content>
