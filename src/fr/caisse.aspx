<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="caisse.aspx.cs" Inherits="WebSite.Fr.Caisse" MasterPageFile="~/fr/MP.Master" Title="Caisse" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Caisse</h1>
    <p><a href="/fr/POS_Sommaire.aspx">Mon panier</a> <a href="/fr/POS_Caisse.aspx">Passer à la caisse</a></p>
</asp:Content>
