<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportProductWithSupplier.aspx.cs" Inherits="WebSite.Admin.onetime.ImportProductWithSupplier" MasterPageFile="~/admin/AdminMP.Master" Title="Importer une liste de prix par fournisseur" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer une liste de prix par fournisseur</h1>
    <p>Fichier délimité par des tabulations avec une ligne d'en-tête: lignes « Fournisseur: » et « Département: », puis code barre, code, nom, inventaire, coût, prix.</p>
    <p><label>Fichier <asp:FileUpload ID="file" runat="server" /></label></p>
    <p><asp:CheckBox ID="chkUtf8" runat="server" Text="Fichier en UTF-8" /></p>
    <p><asp:CheckBox ID="chkInventory" runat="server" Text="Importer l'inventaire (efface toutes les transactions et remet à zéro les produits absents)" /></p>
    <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" />
</asp:Content>
