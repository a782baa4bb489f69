<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../ForgotPassword.aspx.cs" Inherits="ForgotPasswordPage" MasterPageFile="~/fr/MP.Master" Title="Mot de passe oublié" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Mot de passe oublié</h1>
    <p>Entrez votre courriel : vous recevrez un lien pour choisir un nouveau mot de passe.</p>
    <p>
        <asp:Label AssociatedControlID="txtPasswordRecovery" runat="server" Text="Courriel" />
        <asp:TextBox ID="txtPasswordRecovery" runat="server" TextMode="Email" />
        <asp:Button ID="cmdLostPassword" runat="server" Text="Envoyer" OnClick="cmdRecuperatePassword_Click" />
    </p>
    <script>
        function clickButton(e, id) {
            if (e.keyCode !== 13) return true;
            document.getElementById(id).click();
            return false;
        }
    </script>
</asp:Content>
