<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportShopifyPelvilor.aspx.cs" Inherits="WebSite.Admin.import.ImportShopifyPelvilor" MasterPageFile="~/admin/AdminMP.Master" Title="Compléter les produits de Shopify" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Compléter les produits de Shopify</h1>
    <p>Le CSV des produits exporté de Shopify complète les produits existants (marque, catégories, format, photos); l'attribut «&nbsp;Format&nbsp;» doit exister.</p>
    <p><asp:FileUpload ID="fileUploadProduct" runat="server" /> <asp:Button ID="cmdUpload" runat="server" Text="Importer" OnClick="cmdUpload_Click" /></p>
</asp:Content>
