<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../Confirmation.aspx.cs" Inherits="fr_Confirmation" MasterPageFile="~/fr/MP.Master" Title="Confirmation" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Merci pour votre commande</h1>
    <asp:Label ID="lblLastOrderConfirmation" runat="server" />
    <p id="lastOrder"></p>
    <script>
        if (window._order) document.getElementById('lastOrder').textContent = 'Commande ' + _order.IdStr + ' : ' + _order.Total.toFixed(2) + ' $';
    </script>
</asp:Content>
