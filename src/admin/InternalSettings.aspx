<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="InternalSettings.aspx.cs" Inherits="WebSite.Admin.InternalSettings" MasterPageFile="~/admin/AdminMP.Master" Title="Paramètres internes" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Paramètres internes</h1>
    <p><asp:Label AssociatedControlID="txtEnableRecycleProductCategory" runat="server" Text="Catégorie de recyclage des produits (#)" /> <asp:TextBox ID="txtEnableRecycleProductCategory" runat="server" /></p>
    <p><asp:Label AssociatedControlID="lstGroupProducts" runat="server" Text="Regrouper les produits par" />
        <asp:DropDownList ID="lstGroupProducts" runat="server">
            <asp:ListItem Value="0" Text="Aucun regroupement" />
            <asp:ListItem Value="1" Text="Nom" />
        </asp:DropDownList></p>
    <p><asp:CheckBox ID="chkGroupInactiveProduct" runat="server" Text="Regrouper les produits inactifs" /></p>
    <p><asp:CheckBox ID="chkPrixAvecTaxes" runat="server" Text="Prix avec taxes incluses" /></p>
    <p><asp:CheckBox ID="chkEnableExpirationPerStore" runat="server" Text="Dates d'expiration par magasin" /></p>
    <p><asp:CheckBox ID="chkModulePortfolio" runat="server" Text="Module portfolio" /> <asp:CheckBox ID="chkModulePortfolioCanCreated" runat="server" Text="Peut créer un portfolio" /></p>
    <h2>Base de données MySQL (importations)</h2>
    <p><asp:Label AssociatedControlID="txtMySqlDatabase" runat="server" Text="Base de données" /> <asp:TextBox ID="txtMySqlDatabase" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtMySqlUsername" runat="server" Text="Utilisateur" /> <asp:TextBox ID="txtMySqlUsername" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtMySqlPassword" runat="server" Text="Mot de passe" /> <asp:TextBox ID="txtMySqlPassword" runat="server" /></p>
    <asp:Button ID="cmdSave" runat="server" Text="Enregistrer" OnClick="cmdSave_Click" />
</asp:Content>
