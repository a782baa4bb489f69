<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Sales.aspx.cs" Inherits="WebSite.Admin.report.Sales" MasterPageFile="~/admin/AdminMP.Master" Title="Rapport des ventes" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Rapport des ventes</h1>
    <p id="barcodes"></p>
    <script>document.getElementById("barcodes").textContent = _displayBarcodes ? "Codes-barres affichés" : "Codes-barres masqués";</script>
</asp:Content>
