<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportProductFromOblelorViaJson.aspx.cs" Inherits="WebSite.Admin.onetime.ImportProductFromOblelorViaJson" MasterPageFile="~/admin/AdminMP.Master" Title="Importer les produits d'une autre boutique" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer les produits d'une autre boutique</h1>
    <p>Les produits de App_Data/product.json sont importés à chaque affichage de cette page.</p>
</asp:Content>
