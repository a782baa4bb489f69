<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportClientMultiLigne.aspx.cs" Inherits="WebSite.Admin.import.ImportClientMultiLigne" MasterPageFile="~/admin/AdminMP.Master" Title="Importer des clients (multi-lignes)" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer des clients (multi-lignes)</h1>
    <p>CSV (Windows-1252) dont la ligne «&nbsp;Nom&nbsp;» précède les clients.</p>
    <p><asp:FileUpload ID="FileUpload1" runat="server" /> <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" /></p>
</asp:Content>
