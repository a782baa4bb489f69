<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../POS_Sommaire.aspx.cs" Inherits="WebSite.POS_Sommaire" MasterPageFile="~/fr/MP.Master" Title="Panier" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Votre panier</h1>
    <%= CartSummaryHtml %>
    <div id="rowSummaryShip">Livraison par la poste offerte.</div>
    <p><a href="<%: WebSite.SessionVariable.LastPageVisited %>"><%: Pos.Shared.Translation.GetText("ContinueShopping") %></a>
        <a href="POS_Caisse.aspx">Passer à la caisse</a></p>
    <div id="popMessage"></div>
    <script>
        if (window._popMessage) document.getElementById('popMessage').innerHTML = '<b>' + _popMessage.modaltitle + '</b> ' + _popMessage.modalmessage;
    </script>
</asp:Content>
