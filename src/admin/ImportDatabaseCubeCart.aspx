<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportDatabaseCubeCart.aspx.cs" Inherits="WebSite.Admin.PageImportDatabaseCubeCart" MasterPageFile="~/admin/AdminMP.Master" Title="Importer la base CubeCart" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer la base CubeCart</h1>
    <p>Remplace les images, catégories, marques, produits, l'inventaire, les commandes et les clients du site par ceux de la base CubeCart.</p>
    <p><label>Base de données <asp:TextBox ID="txtDatabaseName" runat="server" /></label> <asp:Button ID="cmdCheck" runat="server" Text="Importer" OnClick="cmdCheck_Click" /></p>
</asp:Content>
