<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="EmailMP.Master" Inherits="WebSite.Fr.emails.PageNewComputer" Title="Connexion à partir d'un nouvel ordinateur" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <p>Une connexion à votre compte a été faite à partir d'un nouvel ordinateur.</p>
    <p>Si ce n'était pas vous, changez votre mot de passe.</p>
</asp:Content>
