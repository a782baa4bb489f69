<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../Inscription_Journal.aspx.cs" Inherits="WebSite.Inscription_Journal" MasterPageFile="~/fr/MP.Master" Title="Infolettre" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Infolettre</h1>
    <asp:ValidationSummary ID="ValidationSummary1" runat="server" />
    <p><asp:Label AssociatedControlID="txtEmail" runat="server" Text="Courriel" /> <asp:TextBox ID="txtEmail" runat="server" />
        <asp:RequiredFieldValidator ID="valReqEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="Le courriel est requis." Text="*" Display="Dynamic" />
        <asp:RegularExpressionValidator ID="valRegEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="Le courriel n'est pas valide." Text="*" Display="Dynamic" /></p>
    <asp:RadioButtonList ID="lstChoice" runat="server">
        <asp:ListItem Value="true" Text="Je veux recevoir l'infolettre" Selected="True" />
        <asp:ListItem Value="false" Text="Je ne veux plus recevoir l'infolettre" />
    </asp:RadioButtonList>
    <asp:Button ID="cmdSave" runat="server" Text="Envoyer" OnClick="cmdSave_Click" />
</asp:Content>
