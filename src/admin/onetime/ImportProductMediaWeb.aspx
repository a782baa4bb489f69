<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportProductMediaWeb.aspx.cs" Inherits="WebSite.Admin.onetime.ImportProductMediaWeb" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de l'ancienne boutique MediaWeb" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importation de l'ancienne boutique en ligne (MediaWeb)</h1>
    <h2>Importés</h2>
    <%= RenderImported %>
    <h2>Importés (titre approchant)</h2>
    <%= RenderImportedFuzzy %>
    <h2>Non importés</h2>
    <%= RenderNotImported %>
</asp:Content>
