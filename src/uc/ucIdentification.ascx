<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ucIdentification.ascx.cs" Inherits="WebSite.uc.ucIdentification" %>
<p><asp:Label AssociatedControlID="txtFirstName" runat="server" Text="Prénom" /> <asp:TextBox ID="txtFirstName" runat="server" />
    <asp:RequiredFieldValidator ID="valReqFirstName" runat="server" ControlToValidate="txtFirstName" ErrorMessage="Le prénom est requis." Text="*" /></p>
<p><asp:Label AssociatedControlID="txtNom" runat="server" Text="Nom" /> <asp:TextBox ID="txtNom" runat="server" />
    <asp:RequiredFieldValidator ID="valReqLastName" runat="server" ControlToValidate="txtNom" ErrorMessage="Le nom est requis." Text="*" /></p>
<p><asp:Label AssociatedControlID="txtEmail" runat="server" Text="Courriel" /> <asp:TextBox ID="txtEmail" runat="server" ClientIDMode="Static" />
    <asp:RequiredFieldValidator ID="valReqEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="Le courriel est requis." Text="*" Display="Dynamic" />
    <asp:RegularExpressionValidator ID="rRegExEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="Le courriel n'est pas valide." Text="*" Display="Dynamic" /></p>
<p><asp:Label AssociatedControlID="txtPhone" runat="server" Text="Téléphone" /> <asp:TextBox ID="txtPhone" runat="server" /></p>
<div id="sectionPassword">
    <p><asp:Label AssociatedControlID="txtPassword" runat="server" Text="Mot de passe" /> <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" ClientIDMode="Static" />
        <asp:RequiredFieldValidator ID="valReqPassword" runat="server" ControlToValidate="txtPassword" ErrorMessage="Le mot de passe est requis." Text="*" /></p>
    <p><asp:Label AssociatedControlID="txtPasswordConfirm" runat="server" Text="Confirmer le mot de passe" /> <asp:TextBox ID="txtPasswordConfirm" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="valReqPasswordConfirm" runat="server" ControlToValidate="txtPasswordConfirm" ErrorMessage="La confirmation du mot de passe est requise." Text="*" Display="Dynamic" />
        <asp:CompareValidator ID="valReqPasswordSame" runat="server" ControlToValidate="txtPasswordConfirm" ControlToCompare="txtPassword" ErrorMessage="Les mots de passe diffèrent." Text="*" Display="Dynamic" /></p>
</div>
