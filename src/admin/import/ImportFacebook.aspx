<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportFacebook.aspx.cs" Inherits="WebSite.Admin.import.ImportFacebook" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de Facebook" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer de Facebook</h1>
    <p>Les photos titrées des albums de l'export (app_data/photos_and_videos) deviennent des produits.</p>
    <p><asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" Visible="false" /></p>
</asp:Content>
