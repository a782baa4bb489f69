<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebSettingsWeb.aspx.cs" Inherits="WebSite.Admin.SettingsWeb" MasterPageFile="~/admin/AdminMP.Master" Title="Paramètres de la boutique en ligne" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Boutique en ligne</h1>
    <h2>Affichage</h2>
    <p><asp:Label AssociatedControlID="txtNumberOfProductPerPage" runat="server" Text="Produits par page" /> <asp:TextBox ID="txtNumberOfProductPerPage" runat="server" /></p>
    <p><asp:Label AssociatedControlID="lstSortingDefaultAttrib" runat="server" Text="Tri par défaut" /> <asp:DropDownList ID="lstSortingDefaultAttrib" runat="server" /> <asp:DropDownList ID="lstSortingDefaultAttrib2" runat="server" /> <asp:DropDownList ID="lstSortingDefaultAttrib3" runat="server" /></p>
    <p><asp:CheckBox ID="chkProductMatrixIncludeMultipleDimensionChange" runat="server" Text="Matrice : changer plusieurs dimensions à la fois" /></p>
    <p><asp:Label AssociatedControlID="txtAttributValueVisibleMax" runat="server" Text="Valeurs de champs visibles (maximum)" /> <asp:TextBox ID="txtAttributValueVisibleMax" runat="server" /></p>
    <p><asp:Label AssociatedControlID="lstProductTitleWeb" runat="server" Text="Titre des produits" />
        <asp:DropDownList ID="lstProductTitleWeb" runat="server">
            <asp:ListItem Value="0" Text="Titre" />
            <asp:ListItem Value="1" Text="Titre et valeurs de la variante" />
        </asp:DropDownList></p>
    <p><asp:Label AssociatedControlID="txtProductNbSuggestions" runat="server" Text="Suggestions (nombre)" /> <asp:TextBox ID="txtProductNbSuggestions" runat="server" /></p>
    <p><asp:CheckBox ID="chkDisplayProductCodeOnline" runat="server" Text="Afficher le code de produit" /> <asp:CheckBox ID="chkDisplaySupplierCodeOnline" runat="server" Text="Afficher le code du fournisseur" /></p>
    <p><asp:CheckBox ID="chkDisplayProductOnlineInventoryIsAllStores" runat="server" Text="Inventaire de tous les magasins" /></p>
    <p><asp:Label AssociatedControlID="txtProductPrimaryImageSize" runat="server" Text="Taille de l'image principale" /> <asp:TextBox ID="txtProductPrimaryImageSize" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtNewNbWeeks" runat="server" Text="Nouveaux produits : semaines" /> <asp:TextBox ID="txtNewNbWeeks" runat="server" />
        <asp:Label AssociatedControlID="txtNewProductCountMaxListing" runat="server" Text="nombre maximum" /> <asp:TextBox ID="txtNewProductCountMaxListing" runat="server" /></p>
    <p><asp:CheckBox ID="chkCopyPictureOnCreateProduct" runat="server" Text="Copier les images à la création d'un produit" /></p>
    <h2>Paiement</h2>
    <p><asp:CheckBox ID="chkPaiementAmex" runat="server" Text="Accepter Amex" /> <asp:CheckBox ID="chkPaiementNet30Days" runat="server" Text="Accepter net 30 jours" /></p>
    <p><asp:Label AssociatedControlID="txtInteractEmail" runat="server" Text="Courriel des virements Interac" /> <asp:TextBox ID="txtInteractEmail" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtPayPalApiSignature" runat="server" Text="Signature de l'API PayPal" /> <asp:TextBox ID="txtPayPalApiSignature" runat="server" /></p>
    <asp:Button ID="cmdSave" runat="server" Text="Enregistrer" OnClick="Save_Click" />
</asp:Content>
