<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportCreditNotes.aspx.cs" Inherits="WebSite.Admin.onetime.ImportCreditNotes" MasterPageFile="~/admin/AdminMP.Master" Title="Importer les notes de crédit" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer le solde des notes de crédit</h1>
    <p>Fichier texte avec une ligne d'en-tête; colonnes: téléphone ou numéro de référence du client, nom, montant.</p>
    <p><label>Fichier <asp:FileUpload ID="FileUpload1" runat="server" /></label></p>
    <p><label>Séparateur (tabulation si vide) <asp:TextBox ID="txtSeparator" runat="server" MaxLength="1" Columns="2" /></label></p>
    <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" />
</asp:Content>
