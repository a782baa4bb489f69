<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportSage.aspx.cs" Inherits="WebSite.Admin.import.ImportSage" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de Sage" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer de Sage</h1>
    <h2>Clients</h2>
    <p>Export CSV des clients («&nbsp;Customers&nbsp;» en première ligne, les colonnes en deuxième).</p>
    <p><asp:FileUpload ID="FileUploadClient" runat="server" /> <asp:Button ID="cmdImportClient" runat="server" Text="Importer les clients" OnClick="cmdImportClient_Click" /></p>
    <h2>Inventaire</h2>
    <p>Export CSV de l'inventaire («&nbsp;Inventory&nbsp;» en première ligne, les colonnes en deuxième).</p>
    <p><asp:FileUpload ID="FileUploadInventory" runat="server" /> <asp:Button ID="cmdImportInventory" runat="server" Text="Importer l'inventaire" OnClick="cmdImportInventory_Click" /></p>
</asp:Content>
