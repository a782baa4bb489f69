<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RemplacerTitreProduit.aspx.cs" Inherits="WebSite.Admin.onetime.RemplacerTitreProduit" MasterPageFile="~/admin/AdminMP.Master" Title="Remplacer du texte dans le titre des produits" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Remplacer du texte dans le titre des produits</h1>
    <p><label>Remplacer <asp:TextBox ID="txtReplaceFrom" runat="server" /></label></p>
    <p><label>Par <asp:TextBox ID="txtReplaceBy" runat="server" /></label></p>
    <p><asp:CheckBox ID="chkFr" runat="server" Text="Français" Checked="true" /> <asp:CheckBox ID="chkEn" runat="server" Text="Anglais" Checked="true" /></p>
    <asp:Button ID="cmdReplace" runat="server" Text="Remplacer" OnClick="cmdReplace_Click" />
</asp:Content>
