<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Unsubscribe.aspx.cs" Inherits="WebSite.Unsubscribe" MasterPageFile="~/fr/MP.Master" Title="Désabonnement" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Infolettre</h1>
    <p><asp:Label ID="lblName" runat="server" /> <asp:Label ID="lblEmail" runat="server" /></p>
    <p><asp:Label ID="lblUnsubscribe" runat="server" Visible="false" Text="Vous êtes maintenant désabonné de l'infolettre." /></p>
    <p><asp:Label ID="lblNotSubscribe" runat="server" Visible="false" Text="Vous n'étiez pas abonné à l'infolettre." /></p>
</asp:Content>
