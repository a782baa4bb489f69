<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportProductNotSold.aspx.cs" Inherits="WebSite.Admin.ReportProductNotSold" MasterPageFile="~/admin/AdminMP.Master" Title="Produits non vendus" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Produits non vendus</h1>
    <label>Magasin <select id="lstStore" runat="server" onchange="location.search = '?idStore=' + this.value"></select></label>
</asp:Content>
