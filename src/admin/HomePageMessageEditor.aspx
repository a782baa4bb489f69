<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="HomePageMessageEditor.aspx.cs" Inherits="WebSite.Admin.HomePageMessageEditor" MasterPageFile="~/admin/AdminMP.Master" Title="Message de la page d'accueil" %>
<%@ Register Src="~/admin/ucFileUpload.ascx" TagPrefix="uc" TagName="ucFileUpload" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Message de la page d'accueil</h1>
    <p><asp:Label AssociatedControlID="txtMessageFr" runat="server" Text="Message" /><br /><asp:TextBox ID="txtMessageFr" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></p>
    <p class="english"><asp:Label AssociatedControlID="txtMessageEn" runat="server" Text="Message (anglais)" /><br /><asp:TextBox ID="txtMessageEn" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></p>
    <uc:ucFileUpload ID="ucFileUpload" runat="server" />
    <asp:Button ID="cmdSave" runat="server" Text="Enregistrer" OnClick="cmdSave_Click" />
</asp:Content>
