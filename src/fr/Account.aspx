<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../Account.aspx.cs" Inherits="fr_Account" MasterPageFile="~/fr/MP.Master" Title="Mon compte" %>
<%@ Register Src="~/uc/ucIdentification.ascx" TagPrefix="uc" TagName="Identification" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Mon compte : <%: CustomerName %></h1>

    <h2>Mes réservations</h2>
    <asp:Label ID="lblNoReservations" runat="server" Text="Aucune réservation." />
    <%= Reservations %>

    <h2>Mes commandes</h2>
    <asp:Label ID="lblNoCompletedOrders" runat="server" Text="Aucune commande complétée." />
    <%= CompletedOrders %>

    <h2>Mes informations</h2>
    <asp:ValidationSummary runat="server" />
    <uc:Identification ID="ucIdentification" runat="server" />
    <p><asp:CheckBox ID="chkNewsletter" runat="server" Text="Je veux recevoir l'infolettre" /></p>
    <asp:Button ID="cmdModify" runat="server" Text="Enregistrer" OnClick="cmdModify_Click" />
    <p><a href="POS_VoirList.aspx">Ma liste de souhaits</a> <a href="Login.aspx?action=logout">Me déconnecter</a></p>
</asp:Content>
