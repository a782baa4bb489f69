<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Password_Change.aspx.cs" Inherits="WebSite.Fr.Password_Change" MasterPageFile="~/fr/MP.Master" Title="Nouveau mot de passe" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Nouveau mot de passe</h1>
    <asp:Literal ID="lblErrorCode" runat="server" Visible="false" Text="Ce lien de changement de mot de passe n'est plus valide." />
    <p>
        <asp:Label AssociatedControlID="txtPassword" runat="server" Text="Mot de passe" />
        <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidatorPassword" runat="server" ControlToValidate="txtPassword" ErrorMessage="Entrez un mot de passe." Display="Dynamic" />
        <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="txtPassword" ValidationExpression=".+" ErrorMessage="Mot de passe invalide." Display="Dynamic" />
    </p>
    <p>
        <asp:Label AssociatedControlID="txtPasswordConfirm" runat="server" Text="Confirmer le mot de passe" />
        <asp:TextBox ID="txtPasswordConfirm" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidatorConfirmPassword" runat="server" ControlToValidate="txtPasswordConfirm" ErrorMessage="Confirmez le mot de passe." Display="Dynamic" />
        <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="txtPasswordConfirm" ControlToCompare="txtPassword" ErrorMessage="Les mots de passe ne correspondent pas." Display="Dynamic" />
    </p>
    <asp:Button ID="cmdSave" runat="server" Text="Enregistrer" OnClick="cmdSave_Click" />
</asp:Content>
