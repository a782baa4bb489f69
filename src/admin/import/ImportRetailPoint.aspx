<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportRetailPoint.aspx.cs" Inherits="WebSite.Admin.import.ImportRetailPoint" MasterPageFile="~/admin/AdminMP.Master" Title="Importer de RetailPoint" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer de RetailPoint</h1>
    <p>Exports CSV de RetailPoint, avec la ligne des colonnes.</p>
    <p><label>Magasin <asp:DropDownList ID="lstStore" runat="server" /></label></p>
    <p><label>Lignes X <asp:FileUpload ID="uploadFileLineX" runat="server" /></label></p>
    <p><label>Lignes Y <asp:FileUpload ID="uploadFileLineY" runat="server" /></label></p>
    <p><label>Lignes Z <asp:FileUpload ID="uploadFileLineZ" runat="server" /></label></p>
    <p><asp:CheckBox ID="chkCombineXYZ" runat="server" Text="Combiner les lignes en un attribut X, Y et Z" /></p>
    <p><label>Produits (matrice) <asp:FileUpload ID="uploadFileMatrix" runat="server" /></label></p>
    <p><asp:CheckBox ID="chkRemoveAttribUnused" runat="server" Text="Retirer les attributs inutilisés" /></p>
    <p><asp:CheckBox ID="chkOnlyInventory" runat="server" Text="Inventaire seulement" /></p>
    <p><asp:CheckBox ID="chkYOver1000Only" runat="server" Text="Produits manquants seulement (partie 4)" /></p>
    <p><label>Clients <asp:FileUpload ID="uploadFileCustomer" runat="server" /></label></p>
    <p><label>Cartes cadeaux et notes de crédit <asp:FileUpload ID="uploadFileGiftCardAndCreditNote" runat="server" /></label></p>
    <p><asp:Button ID="cmdGo" runat="server" Text="Importer" OnClick="cmdGo_Click" />
        <asp:Button ID="cmdImportMatricIdNotDigit" runat="server" Text="Trouver les produits manquants" OnClick="cmdFindMissingProducts" /></p>
</asp:Content>
