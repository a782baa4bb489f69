<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportOpenCart.aspx.cs" Inherits="WebSite.Admin.onetime.ImportOpenCart" MasterPageFile="~/admin/AdminMP.Master" Title="Importer une boutique OpenCart" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer les produits d'une boutique OpenCart</h1>
    <p>Base de données MySQL sur ce serveur (localhost).</p>
    <p><label>Base de données <asp:TextBox ID="txtDbName" runat="server" /></label></p>
    <p><label>Utilisateur <asp:TextBox ID="txtDbUsername" runat="server" /></label></p>
    <p><label>Mot de passe <asp:TextBox ID="txtDebPassword" runat="server" TextMode="Password" /></label></p>
    <asp:Button ID="cmdTestConnection" runat="server" Text="Tester la connexion" OnClick="cmdTestConnection_Click" />
    <asp:Button ID="cmdImportProduct" runat="server" Text="Importer les produits" OnClick="cmdImportProduct_Click" />
</asp:Content>
