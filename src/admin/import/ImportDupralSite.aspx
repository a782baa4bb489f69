<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportDupralSite.aspx.cs" Inherits="WebSite.Admin.import.ImportDupralSite" MasterPageFile="~/admin/AdminMP.Master" Title="Importer d'un site Drupal" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer d'un site Drupal</h1>
    <p>Les descriptions et photos des produits dont le code est connu.</p>
    <p><label>Page de départ <asp:TextBox ID="txtUrlStart" runat="server" Columns="60" /></label> <asp:Button ID="cmdFindPages" runat="server" Text="Importer" OnClick="cmdFindPages_Click" /></p>
</asp:Content>
