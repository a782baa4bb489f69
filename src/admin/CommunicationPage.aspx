<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CommunicationPage.aspx.cs" Inherits="WebSite.Admin.CommunicationPage" MasterPageFile="~/admin/AdminMP.Master" Title="Courriels automatiques" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Courriels automatiques aux clients</h1>
    <table>
        <tr><td><input type="checkbox" id="chk1" runat="server" data-id="1" /></td><td><a href="CommunicationEdit.aspx?id=1">Inscription en attente de validation</a></td></tr>
        <tr><td><input type="checkbox" id="chk2" runat="server" data-id="2" /></td><td><a href="CommunicationEdit.aspx?id=2">Confirmation d'inscription</a></td></tr>
        <tr><td><input type="checkbox" id="chk3" runat="server" data-id="3" /></td><td><a href="CommunicationEdit.aspx?id=3">Lien pour changer le mot de passe</a></td></tr>
        <tr><td><input type="checkbox" id="chk4" runat="server" data-id="4" /></td><td><a href="CommunicationEdit.aspx?id=4">Transaction reçue</a></td></tr>
        <tr><td><input type="checkbox" id="chk5" runat="server" data-id="5" /></td><td><a href="CommunicationEdit.aspx?id=5">Transaction complétée au magasin</a></td></tr>
        <tr><td><input type="checkbox" id="chk6" runat="server" data-id="6" /></td><td><a href="CommunicationEdit.aspx?id=6">Changement du statut de livraison</a></td></tr>
        <tr><td><input type="checkbox" id="chk12" runat="server" data-id="12" /></td><td><a href="CommunicationEdit.aspx?id=12">Inscription à l'infolettre</a></td></tr>
        <tr><td><input type="checkbox" id="chk13" runat="server" data-id="13" /></td><td><a href="CommunicationEdit.aspx?id=13">Désinscription de l'infolettre</a></td></tr>
        <tr><td><input type="checkbox" id="chk14" runat="server" data-id="14" /></td><td><a href="CommunicationEdit.aspx?id=14">Demande de crédit (à l'administrateur)</a></td></tr>
        <tr><td><input type="checkbox" id="chk23" runat="server" data-id="23" /></td><td><a href="CommunicationEdit.aspx?id=23">Lien de carte de crédit pour un dépôt de sécurité</a></td></tr>
    </table>
    <p>Panier abandonné après <asp:TextBox ID="txtAbandonCartFor" runat="server" /> heures</p>
    <p>Certificat cadeau : <a href="<%= GiftCardUrl %>"><%= GiftCardUrl %></a></p>
    <script>
        document.querySelectorAll('input[data-id]').forEach(function (c) {
            c.onclick = function () { fetch('AjaxCommunication.ashx?action=enable&id=' + c.getAttribute('data-id') + '&enable=' + c.checked); };
        });
    </script>
</asp:Content>
