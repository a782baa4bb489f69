<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="import-woocommerce.aspx.cs" Inherits="WebSite.Admin.onetime.ImportWooCommerce" MasterPageFile="~/admin/AdminMP.Master" Title="Importer une boutique WooCommerce" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer une boutique WooCommerce (base de données MySQL sur ce serveur)</h1>
    <p><label>Base de données <asp:TextBox ID="txtDbName" runat="server" /></label></p>
    <p><label>Utilisateur <asp:TextBox ID="txtDbUsername" runat="server" /></label></p>
    <p><label>Mot de passe <asp:TextBox ID="txtDebPassword" runat="server" TextMode="Password" /></label></p>
    <p><label>Préfixe des tables <asp:TextBox ID="txtWordPressPrefix" runat="server" Text="wp_" /></label></p>
    <asp:Button ID="cmdTestConnection" runat="server" Text="Tester la connexion" OnClick="cmdTestConnection_Click" />
    <asp:Button ID="cmdImportProduct" runat="server" Text="Importer les produits" OnClick="cmdImportProduct_Click" />
    <asp:Button ID="cmdImportCustomer" runat="server" Text="Importer les clients" OnClick="cmdImportCustomer_Click" />
</asp:Content>
