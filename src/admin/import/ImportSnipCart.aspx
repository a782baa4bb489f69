<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportSnipCart.aspx.cs" Inherits="WebSite.Admin.import.ImportSnipCart" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de Snipcart" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer de Snipcart</h1>
    <p>Le JSON des produits du site Snipcart; les images sont lues dans App_Data/import/snipcart/images/.</p>
    <p><asp:FileUpload ID="FileUpload1" runat="server" /> <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" /></p>
</asp:Content>
