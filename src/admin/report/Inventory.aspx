<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Inventory.aspx.cs" Inherits="WebSite.Admin.report.Inventory" MasterPageFile="~/admin/AdminMP.Master" Title="Rapport d'inventaire" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Rapport d'inventaire</h1>
</asp:Content>
