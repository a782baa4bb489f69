<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportProduct.aspx.cs" Inherits="WebSite.Admin.ImportProduct" MasterPageFile="~/admin/AdminMP.Master" Title="Importer des produits" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer des produits</h1>
    <div id="step1" runat="server">
        <p>Fichier texte délimité, la première ligne donnant le nom des colonnes.</p>
        <p><label>Fichier <asp:FileUpload ID="file" runat="server" /></label></p>
        <p><label>Délimiteur (tabulation si vide) <asp:TextBox ID="txtDelimiter" runat="server" MaxLength="1" Columns="2" /></label></p>
        <p><asp:CheckBox ID="chkMatrixAcomba" runat="server" Text="Matrice Acomba (ligne modèle: code sans code barre)" /></p>
        <p><asp:CheckBox ID="chkMatrixWooCommerce" runat="server" Text="Matrice WooCommerce (Type variable / variation)" /></p>
        <asp:Button ID="cmdUpload" runat="server" Text="Téléverser" OnClick="cmdUpload_Click" />
    </div>
    <div id="step2" runat="server">
        <asp:Button ID="cmdRestart" runat="server" Text="Recommencer" OnClick="cmdRestart_Click" />
        <table>
            <thead><tr><th>Colonne</th><th>Première ligne</th><th>Champ</th><th>Attribut</th></tr></thead>
            <tr><td><asp:TextBox ID="txtHeader1" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField1" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField1" runat="server" /></td><td><asp:DropDownList ID="lstAttrib1" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader2" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField2" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField2" runat="server" /></td><td><asp:DropDownList ID="lstAttrib2" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader3" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField3" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField3" runat="server" /></td><td><asp:DropDownList ID="lstAttrib3" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader4" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField4" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField4" runat="server" /></td><td><asp:DropDownList ID="lstAttrib4" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader5" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField5" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField5" runat="server" /></td><td><asp:DropDownList ID="lstAttrib5" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader6" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField6" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField6" runat="server" /></td><td><asp:DropDownList ID="lstAttrib6" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader7" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField7" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField7" runat="server" /></td><td><asp:DropDownList ID="lstAttrib7" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader8" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField8" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField8" runat="server" /></td><td><asp:DropDownList ID="lstAttrib8" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader9" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField9" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField9" runat="server" /></td><td><asp:DropDownList ID="lstAttrib9" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader10" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField10" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField10" runat="server" /></td><td><asp:DropDownList ID="lstAttrib10" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader11" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField11" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField11" runat="server" /></td><td><asp:DropDownList ID="lstAttrib11" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader12" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField12" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField12" runat="server" /></td><td><asp:DropDownList ID="lstAttrib12" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader13" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField13" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField13" runat="server" /></td><td><asp:DropDownList ID="lstAttrib13" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader14" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField14" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField14" runat="server" /></td><td><asp:DropDownList ID="lstAttrib14" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader15" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField15" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField15" runat="server" /></td><td><asp:DropDownList ID="lstAttrib15" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader16" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField16" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField16" runat="server" /></td><td><asp:DropDownList ID="lstAttrib16" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader17" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField17" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField17" runat="server" /></td><td><asp:DropDownList ID="lstAttrib17" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader18" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField18" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField18" runat="server" /></td><td><asp:DropDownList ID="lstAttrib18" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader19" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField19" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField19" runat="server" /></td><td><asp:DropDownList ID="lstAttrib19" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader20" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField20" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField20" runat="server" /></td><td><asp:DropDownList ID="lstAttrib20" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader21" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField21" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField21" runat="server" /></td><td><asp:DropDownList ID="lstAttrib21" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader22" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField22" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField22" runat="server" /></td><td><asp:DropDownList ID="lstAttrib22" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader23" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField23" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField23" runat="server" /></td><td><asp:DropDownList ID="lstAttrib23" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader24" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField24" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField24" runat="server" /></td><td><asp:DropDownList ID="lstAttrib24" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader25" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField25" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField25" runat="server" /></td><td><asp:DropDownList ID="lstAttrib25" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader26" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField26" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField26" runat="server" /></td><td><asp:DropDownList ID="lstAttrib26" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader27" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField27" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField27" runat="server" /></td><td><asp:DropDownList ID="lstAttrib27" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader28" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField28" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField28" runat="server" /></td><td><asp:DropDownList ID="lstAttrib28" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader29" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField29" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField29" runat="server" /></td><td><asp:DropDownList ID="lstAttrib29" runat="server" /></td></tr>
        </table>
        <p><label>Trouver les produits existants par
            <asp:DropDownList ID="lstMatchBy" runat="server">
                <asp:ListItem Value="0">Code barre puis code</asp:ListItem>
                <asp:ListItem Value="1">Id de référence</asp:ListItem>
                <asp:ListItem Value="2">Code fournisseur</asp:ListItem>
                <asp:ListItem Value="3">Code barre seulement</asp:ListItem>
                <asp:ListItem Value="4">Titre</asp:ListItem>
            </asp:DropDownList></label></p>
        <p><label>Magasin <asp:DropDownList ID="lstStore" runat="server" /></label></p>
        <p><asp:CheckBox ID="chkUpdateExisting" runat="server" Text="Mettre à jour les produits existants" /></p>
        <p><asp:CheckBox ID="chkIfNotFoundImport" runat="server" Text="Créer les produits non trouvés, dans la catégorie" /> <asp:TextBox ID="txtIfNotFoundImportIn" runat="server" /></p>
        <p><asp:CheckBox ID="chkDoNotImportIfInventoryIs0" runat="server" Text="Ne pas importer si l'inventaire est 0" /></p>
        <p><asp:CheckBox ID="chkCodeBarCodeMixed" runat="server" Text="Codes et codes barres mélangés" /></p>
        <p><asp:CheckBox ID="chkBulkAssignInventoryToReferenceUnit" runat="server" Text="Vrac: l'inventaire va au produit de référence" /></p>
        <p><asp:CheckBox ID="chkInventoryReset" runat="server" Text="Mettre à 0 l'inventaire des produits absents du fichier" /></p>
        <p><asp:CheckBox ID="chkDeleteProductNotImported" runat="server" Text="Effacer les produits absents du fichier" /></p>
        <p><asp:CheckBox ID="chkImportInventory" runat="server" Text="Réception de marchandise seulement (une par date)" /></p>
        <p><asp:CheckBox ID="chkDeleteTransactions" runat="server" Text="Effacer toutes les transactions avant" /></p>
        <asp:Button ID="cmdDuplicate" runat="server" Text="Vérifier les doublons" OnClick="cmdDuplicate_Click" />
        <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" />
    </div>
</asp:Content>
