<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GiftCards.aspx.cs" Inherits="WebSite.Admin.GiftCards" MasterPageFile="~/admin/AdminMP.Master" Title="Cartes cadeaux" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Cartes cadeaux avec un solde</h1>
    <table id="giftcards"><thead><tr><th>Numéro</th><th>Solde</th><th>Client</th></tr></thead><tbody></tbody></table>
    <p><a href="GiftReinitialize.aspx">Ré-initialiser une carte</a></p>
</asp:Content>
<asp:Content ContentPlaceHolderID="cpFooter" runat="server">
    <script>
        document.addEventListener('DOMContentLoaded', function () {
            JSON.parse(_giftcards).forEach(function (c) {
                var tr = document.querySelector('#giftcards tbody').insertRow();
                [c.Number, c.Amount.toFixed(2) + ' $', c.Customer].forEach(function (v) { tr.insertCell().textContent = v; });
            });
        });
    </script>
</asp:Content>
