<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportLPos.aspx.cs" Inherits="WebSite.Admin.import.ImportLPos" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de LPos" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer de LPos</h1>
    <p><label>Produits (script de la base de données, texte délimité par tabulations) <asp:FileUpload ID="FileUploadDBScript" runat="server" /></label></p>
    <p><label>Rapport «&nbsp;Liste de PLU avec Parent-Enfant&nbsp;» (texte) <asp:FileUpload ID="fileUploadFichierParentEnfant" runat="server" /></label></p>
    <p><label>Rapport «&nbsp;Inventaire en main&nbsp;» (texte) <asp:FileUpload ID="FileUploadQty" runat="server" /></label></p>
    <p><asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" /></p>
</asp:Content>
