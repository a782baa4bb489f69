<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AdminGeneral.aspx.cs" Inherits="WebSite.AdminGeneral" MasterPageFile="~/admin/AdminMP.Master" Title="Maintenance" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Maintenance</h1>
    <h2>Caisses et serveur de communication</h2>
        <p><asp:Button ID="cmdPosUpdate" runat="server" Text="Mettre à jour le programme des caisses" OnClick="cmdPosUpdate_Click" /></p>
        <p><asp:Button ID="cmdRequestError" runat="server" Text="Demander le journal d'erreurs des caisses" OnClick="cmdRequestError_Click" /></p>
        <p><asp:Button ID="cmdSetDatabaseReset" runat="server" Text="Réinitialiser la base de données des caisses" OnClick="cmdSetDatabaseReset_Click" /></p>
        <p><asp:CheckBox ID="chkSimuateServerDown" runat="server" Text="Simuler le serveur en panne" AutoPostBack="true" OnCheckedChanged="chkSimuateServerDown_CheckedChanged" /></p>
        <p><asp:Button ID="cmdCheckSSL" runat="server" Text="Vérifier le certificat SSL" OnClick="cmdCheckSSL_Click" /></p>
        <p><asp:Button ID="cmdReloadSettings" runat="server" Text="Relire les paramètres" OnClick="cmdReloadSettings_Click" /></p>
        <p><asp:Button ID="cmdError" runat="server" Text="Provoquer une erreur" OnClick="cmdError_Click" /></p>
    <h2>Inventaire</h2>
        <p><asp:Button ID="cmdInProcess" runat="server" Text="Recalculer les réservations" OnClick="cmdInProcess_Click" /></p>
        <p><asp:Button ID="cmdRecalculateInTransfer" runat="server" Text="Recalculer l'inventaire en transfert" OnClick="cmdRecalculateInTransfer_Click" /></p>
        <p><asp:Button ID="cmdRecalculateInventorySinceLastInventory" runat="server" Text="Recalculer l'inventaire depuis le dernier inventaire" OnClick="cmdRecalculateInventorySinceLastInventory_Click" /></p>
        <p><asp:Button ID="cmdTakeInventoryFromLinkedProduct" runat="server" Text="Prendre l'inventaire des produits liés" OnClick="cmdTakeInventoryFromLinkedProduct_Click" /></p>
        <p><asp:Button ID="cmdRecalculateCreditNote" runat="server" Text="Recalculer les notes de crédit" OnClick="cmdRecalculateCreditNote_Click" /></p>
    <h2>Produits</h2>
        <p><asp:Button ID="cmdSetDefaultCategory" runat="server" Text="Catégorie par défaut" OnClick="cmdSetDefaultCategory_Click" /></p>
        <p><asp:Button ID="cmdRemoveProductCodeFromTitle" runat="server" Text="Enlever le code de produit des titres" OnClick="cmdRemoveProductCodeFromTitle_Click" /></p>
        <p><asp:Button ID="cmdRemoveManufacturerFromTitle" runat="server" Text="Enlever le fabricant des titres" OnClick="cmdRemoveManufacturerFromTitle_Click" /></p>
        <p><asp:Button ID="chkNormalizedProductTitleCapitalization" runat="server" Text="Normaliser les majuscules des titres" OnClick="chkNormalizedProductTitleCapitalization_Click" /></p>
        <p><asp:Button ID="cmdDeleteProductDoubleProductcode" runat="server" Text="Effacer les produits au code en double" OnClick="cmdDeleteProductDoubleProductcode_Click" /></p>
        <p><asp:Button ID="cmdProductCleanupInvalidData" runat="server" Text="Nettoyer les données invalides" OnClick="cmdProductCleanupInvalidData_Click" /></p>
        <p><asp:Button ID="cmdProductCustomAttributCleanup" runat="server" Text="Nettoyer les champs personnalisés des produits" OnClick="cmdProductCustomAttributCleanup_Click" /></p>
    <h2>Champs, catégories et étiquettes</h2>
        <p><asp:Button ID="cmdSetAllAttribNotAssignedToNewProduct" runat="server" Text="Champs personnalisés non assignés aux nouveaux produits" OnClick="cmdSetAllAttribNotAssignedToNewProduct_Click" /></p>
        <p><asp:Button ID="cmdDeleteAtribLittleUsed" runat="server" Text="Effacer les champs peu utilisés" OnClick="cmdDeleteAttribLittleUsed" /></p>
        <p><asp:TextBox ID="txtCategoryToSetVisibleOnline" runat="server" /> <asp:Button ID="cmdSetVisible" runat="server" Text="Rendre visible la catégorie et ses sous-catégories" OnClick="cmdSetVisible_Click" /></p>
        <p><asp:TextBox ID="txtCategoryRemoveAttrib" runat="server" /> <asp:Button ID="cmdCategoryRemoveAttrib" runat="server" Text="Enlever les champs de la catégorie et ses sous-catégories" OnClick="cmdCategoryRemoveAttrib_Click" /></p>
        <p><asp:Button ID="cmdFlipAddressAndNote" runat="server" Text="Inverser l'adresse et la note des marques" OnClick="cmdFlipAddressAndNote_Click" /></p>
        <p><asp:Button ID="cmdStickerPriceWithNoRebate" runat="server" Text="Étiquettes : prix final sans rabais" OnClick="cmdStickerPriceWithNoRebate_Click" /></p>
    <h2>Clients</h2>
        <p><asp:Button ID="cmdDeleteCustomer" runat="server" Text="Effacer les clients vides" OnClick="cmdDeleteCustomer_Click" /></p>
        <p><asp:Button ID="cmdNormalizePhone" runat="server" Text="Normaliser les numéros de téléphone" OnClick="cmdNormalizePhone_Click" /></p>
        <p><asp:Button ID="cmdWishListCleanup" runat="server" Text="Nettoyer les listes cadeaux" OnClick="cmdWishListCleanup_Click" /></p>
        <p><asp:Button ID="cmdDeleteOldMessage" runat="server" Text="Effacer les vieux messages" OnClick="cmdDeleteOldMessage_Click" /></p>
        <p><asp:Button ID="cmdDeleteExpiredPromotion" runat="server" Text="Effacer les promotions expirées" OnClick="cmdDeleteExpiredPromotion_Click" /></p>
    <h2>Marketing</h2>
        <p><asp:TextBox ID="txtAbandonCartNbDays" runat="server" /> jours <asp:Button ID="cmdAbandonCart" runat="server" Text="Courriel des paniers abandonnés" OnClick="cmdAbandonCart_Click" /></p>
        <p><asp:Button ID="cmdSiteMap" runat="server" Text="Mettre à jour le plan du site" OnClick="cmdSiteMap_Click" /></p>
    <h2>Employés</h2>
        <p><asp:Button ID="cmdPunchOut" runat="server" Text="Punch out de tous les employés" OnClick="cmdPunchOut_Click" /></p>
</asp:Content>
