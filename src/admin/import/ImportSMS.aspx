<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportSMS.aspx.cs" Inherits="WebSite.Admin.import.ImportSMS" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de SMS" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer de SMS</h1>
    <h2>Produits</h2>
    <p>Rapport «&nbsp;Liste de prix avec coût par sous-département&nbsp;» en CSV.</p>
    <p><asp:FileUpload ID="FileUploadProduct" runat="server" /> <asp:Button ID="cmdImportProducts" runat="server" Text="Importer les produits" OnClick="cmdImportProducts_Click" /></p>
    <h2>Inventaire</h2>
    <p>Rapport «&nbsp;Valeur d'inventaire&nbsp;» en CSV.</p>
    <p><asp:FileUpload ID="FileUploadInventory" runat="server" /> <asp:Button ID="cmdImportInventory" runat="server" Text="Importer l'inventaire" OnClick="cmdImportInventory_Click" /></p>
    <h2>Fournisseurs</h2>
    <p>Rapport «&nbsp;Liste de prix par fournisseur&nbsp;» en CSV.</p>
    <p><asp:FileUpload ID="FileUploadSupplier" runat="server" /> <asp:Button ID="cmdImportSupplier" runat="server" Text="Importer les fournisseurs" OnClick="cmdImportSupplier_Click" /></p>
</asp:Content>
