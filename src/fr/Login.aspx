<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../login.aspx.cs" Inherits="LoginPage" MasterPageFile="~/fr/MP.Master" Title="Connexion" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Connexion à votre compte</h1>
    <p>
        <asp:Label AssociatedControlID="txtEmail" runat="server" Text="Courriel" />
        <asp:TextBox ID="txtEmail" runat="server" TextMode="Email" />
    </p>
    <p>
        <asp:Label AssociatedControlID="txtPassword" runat="server" Text="Mot de passe" />
        <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
    </p>
    <p>
        <asp:Button ID="cmdLoggin" runat="server" Text="Se connecter" OnClick="cmdLoggin_Click" />
        <a href="/fr/ForgotPassword.aspx">Mot de passe oublié?</a>
    </p>
</asp:Content>
