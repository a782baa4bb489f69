<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="EmailMP.Master" Inherits="WebSite.Fr.emails.OrderShippedPage" Title="Votre commande a été expédiée" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <p>Votre commande a été expédiée.</p>
    <p>Numéro de suivi : <strong><%: Request.QueryString["tracking"] %></strong></p>
    <p><a href="<%: Request.QueryString["orderUrl"] %>">Voir votre commande</a></p>
</asp:Content>
