<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportGiftCard.aspx.cs" Inherits="WebSite.Admin.ImportGiftCard" MasterPageFile="~/admin/AdminMP.Master" Title="Importer des cartes cadeaux" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer le solde des cartes cadeaux</h1>
    <p>Fichier texte, une carte par ligne: le montant puis le numéro, séparés par une tabulation ou un point-virgule.</p>
    <p><label>Fichier <asp:FileUpload ID="FileUpload1" runat="server" /></label></p>
    <p><asp:CheckBox ID="chkDelete" runat="server" Text="Effacer toutes les cartes cadeaux existantes avant" /></p>
    <p><asp:CheckBox ID="chkNegative" runat="server" Text="Les montants du fichier sont négatifs" /></p>
    <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" />
</asp:Content>
