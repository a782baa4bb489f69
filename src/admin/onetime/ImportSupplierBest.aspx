<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportSupplierBest.aspx.cs" Inherits="WebSite.Admin.onetime.ImportSupplierBest" MasterPageFile="~/admin/AdminMP.Master" Title="Importer les fournisseurs (Best)" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer les fournisseurs du rapport Best</h1>
    <p>Rapport texte délimité par des tabulations.</p>
    <p><label>Fichier <asp:FileUpload ID="FileUpload1" runat="server" /></label></p>
    <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" />
</asp:Content>
