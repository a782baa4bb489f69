<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Exporter.aspx.cs" Inherits="WebSite.Admin.Exporter" MasterPageFile="~/admin/AdminMP.Master" Title="Exportation" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Exportation</h1>
    <asp:Button ID="cmdProduct" runat="server" Text="Exporter les produits" OnClick="cmdProduct_Click" />
</asp:Content>
