<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PageLogin.aspx.cs" Inherits="WebSite.Admin.PageLogin" MasterPageFile="~/admin/AdminMP.Master" Title="Connexion" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Connexion</h1>
    <p>
        <asp:Label AssociatedControlID="txtPassword" runat="server" Text="Mot de passe" />
        <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
        <asp:Button ID="cmdConnect" runat="server" Text="Connexion" OnClick="cmdConnect_Click" />
    </p>
</asp:Content>
