<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportShopify.aspx.cs" Inherits="WebSite.Admin.import.ImportShopify" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de Shopify" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer de Shopify</h1>
    <p>Le CSV des produits exporté de Shopify (UTF-8).</p>
    <p><asp:FileUpload ID="fileUploadProduct" runat="server" /></p>
    <p><asp:CheckBox ID="chkImportUnpublished" runat="server" Text="Importer les produits non publiés" /></p>
    <p><asp:CheckBox ID="chkCreateProduct" runat="server" Text="Créer les produits non trouvés" Checked="true" /></p>
    <p><asp:CheckBox ID="chkAddPhotos" runat="server" Text="Ajouter les photos aux nouveaux produits" Checked="true" /></p>
    <p><asp:CheckBox ID="chkUpdatePhotos" runat="server" Text="Ajouter les photos aux produits existants" /></p>
    <p><asp:Button ID="cmdUpload" runat="server" Text="Importer" OnClick="cmdUpload_Click" /></p>
</asp:Content>
