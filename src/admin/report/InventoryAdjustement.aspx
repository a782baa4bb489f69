<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="InventoryAdjustement.aspx.cs" Inherits="WebSite.Admin.report.InventoryAdjustement" MasterPageFile="~/admin/AdminMP.Master" Title="Ajustements d'inventaire" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Ajustements d'inventaire</h1>
</asp:Content>
