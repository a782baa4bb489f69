<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BannersPage.aspx.cs" Inherits="WebSite.Admin.BannersPage" MasterPageFile="~/admin/AdminMP.Master" Title="Bannières" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Bannières</h1>
    <%= WriteBannersEdit %>
    <h2>Ajouter une bannière</h2>
    <p><asp:Label AssociatedControlID="FileUploadBannerImage" runat="server" Text="Image ou vidéo" /> <asp:FileUpload ID="FileUploadBannerImage" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtBannerLink" runat="server" Text="Lien" /> <asp:TextBox ID="txtBannerLink" runat="server" /></p>
    <p><asp:CheckBox ID="chkOpenLinkNewTab" runat="server" Text="Ouvrir le lien dans un nouvel onglet" /></p>
    <p><asp:Label AssociatedControlID="txtNewBannerTitleFr" runat="server" Text="Titre" /> <asp:TextBox ID="txtNewBannerTitleFr" runat="server" /></p>
    <p id="bilingualMsg" runat="server"><asp:Label AssociatedControlID="txtNewBannerTitleEn" runat="server" Text="Titre (anglais)" /> <asp:TextBox ID="txtNewBannerTitleEn" runat="server" /></p>
    <asp:Button ID="cmdAddBanner" runat="server" Text="Ajouter" OnClick="cmdAddBanner_Click" />
</asp:Content>
