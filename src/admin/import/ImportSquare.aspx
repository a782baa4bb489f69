<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportSquare.aspx.cs" Inherits="WebSite.Admin.import.ImportSquare" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de Square" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer de Square</h1>
    <h2>Fichier</h2>
    <p>Le CSV de la bibliothèque d'articles exporté de Square (UTF-8).</p>
    <p><asp:FileUpload ID="FileUploadImport" runat="server" /> <asp:Button ID="cmdImport" runat="server" Text="Importer le fichier" OnClick="cmdImport_Click" /></p>
    <h2>API de Square</h2>
    <p><label>Jeton d'accès <asp:TextBox ID="txtSquareApikey" runat="server" Columns="60" /></label></p>
    <p><asp:CheckBox ID="chkImportNew" runat="server" Text="Créer les nouveaux produits" /></p>
    <p><asp:CheckBox ID="chkUpdate" runat="server" Text="Mettre à jour les produits existants" /></p>
    <p><asp:CheckBox ID="chkImportTitle" runat="server" Text="Importer les titres" /></p>
    <p><asp:CheckBox ID="chkImportPhotos" runat="server" Text="Importer les photos" /></p>
    <p><asp:CheckBox ID="chkImportInventory" runat="server" Text="Importer l'inventaire" /></p>
    <p><asp:Button ID="cmdImportViaApiKey" runat="server" Text="Importer par l'API" OnClick="cmdImportViaApiKey_Click" /></p>
</asp:Content>
