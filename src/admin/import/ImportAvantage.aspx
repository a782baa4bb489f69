<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportAvantage.aspx.cs" Inherits="WebSite.Admin.import.ImportAvantage" MasterPageFile="~/admin/AdminMP.Master" Title="Importer d'Avantage" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer d'Avantage</h1>
    <h2>Clients</h2>
    <p>Rapport «&nbsp;Liste générale des clients&nbsp;» en CSV.</p>
    <p><asp:FileUpload ID="FileUploadCustomer" runat="server" /> <asp:Button ID="cmdImportCustomer" runat="server" Text="Importer les clients" OnClick="cmdImportCustomer_Click" /></p>
    <h2>Produits</h2>
    <p>Rapport «&nbsp;Analyse des stocks par fournisseur&nbsp;» en CSV.</p>
    <p><asp:FileUpload ID="FileUploadProducts" runat="server" /> <asp:Button ID="cmdImportProducts" runat="server" Text="Importer les produits" OnClick="cmdImportProducts_Click" /></p>
</asp:Content>
