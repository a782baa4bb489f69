<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportProductGoDaddy.aspx.cs" Inherits="WebSite.Admin.onetime.ImportProductGoDaddy" MasterPageFile="~/admin/AdminMP.Master" Title="Importer une boutique GoDaddy" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer les produits d'une boutique GoDaddy</h1>
    <p><label>Adresse de la boutique <asp:TextBox ID="txtUrl" runat="server" Columns="60" /></label></p>
    <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" />
</asp:Content>
