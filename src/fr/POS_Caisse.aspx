<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../POS_Caisse.aspx.cs" Inherits="WebSite.POS_Caisse" MasterPageFile="~/fr/MP.Master" Title="Caisse" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Caisse</h1>
    <asp:ValidationSummary ID="ValidationSummary1" runat="server" />

    <h2>Vos coordonnées</h2>
    <p><asp:Label AssociatedControlID="fname" runat="server" Text="Prénom" /> <asp:TextBox ID="fname" runat="server" /></p>
    <p><asp:Label AssociatedControlID="lname" runat="server" Text="Nom" /> <asp:TextBox ID="lname" runat="server" /></p>
    <p><asp:Label AssociatedControlID="email" runat="server" Text="Courriel" /> <asp:TextBox ID="email" runat="server" />
        <asp:RegularExpressionValidator ID="rRegExEmail" runat="server" ControlToValidate="email" ErrorMessage="Le courriel n'est pas valide." Text="*" Display="Dynamic" /></p>
    <p><asp:Label AssociatedControlID="phone" runat="server" Text="Téléphone" /> <asp:TextBox ID="phone" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtCell" runat="server" Text="Cellulaire" /> <asp:TextBox ID="txtCell" runat="server" /></p>

    <h2>Adresse de facturation</h2>
    <p><asp:Label AssociatedControlID="txtAddress1" runat="server" Text="Adresse" /> <asp:TextBox ID="txtAddress1" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtAddress2" runat="server" Text="Adresse (suite)" /> <asp:TextBox ID="txtAddress2" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtCity" runat="server" Text="Ville" /> <asp:TextBox ID="txtCity" runat="server" /></p>
    <p><label for="lstProvince">Province</label> <select id="lstProvince" name="lstProvince"><option value=""></option><% foreach (var p in Pos.Shared.Customer.Provinces) { %><option value="<%= p.Key %>"<%= p.Key == Province ? " selected" : "" %>><%: p.Value %></option><% } %></select></p>
    <p><label for="lstCountry">Pays</label> <select id="lstCountry" name="lstCountry"><% foreach (var c in Pos.Shared.Settings.Current.ShippingCountries) { %><option<%= c == Country ? " selected" : "" %>><%: c %></option><% } %></select></p>
    <p><asp:Label AssociatedControlID="zip" runat="server" Text="Code postal" /> <asp:TextBox ID="zip" runat="server" /></p>

    <div id="sectionShipping" runat="server">
        <h2>Adresse de livraison</h2>
        <p>
            <asp:RadioButton ID="radShippingAddressSame" runat="server" ClientIDMode="Static" GroupName="shipping" Checked="true" Text="Même adresse que la facturation"
                onclick="document.getElementById('divShippingAddress').style.display = 'none'" />
            <asp:RadioButton ID="radShippingAddressDifferent" runat="server" ClientIDMode="Static" GroupName="shipping" Text="Une autre adresse"
                onclick="document.getElementById('divShippingAddress').style.display = 'block'" />
        </p>
        <div id="divShippingAddress" style="display: none">
            <p><asp:Label AssociatedControlID="txtShipAddress1" runat="server" Text="Adresse" /> <asp:TextBox ID="txtShipAddress1" runat="server" /></p>
            <p><asp:Label AssociatedControlID="txtShipAddress2" runat="server" Text="Adresse (suite)" /> <asp:TextBox ID="txtShipAddress2" runat="server" /></p>
            <p><asp:Label AssociatedControlID="txtShipCity" runat="server" Text="Ville" /> <asp:TextBox ID="txtShipCity" runat="server" /></p>
            <p><label for="lstShipProvince">Province</label> <select id="lstShipProvince" name="lstShipProvince"><option value=""></option><% foreach (var p in Pos.Shared.Customer.Provinces) { %><option value="<%= p.Key %>"<%= p.Key == ShipProvince ? " selected" : "" %>><%: p.Value %></option><% } %></select></p>
            <p><label for="lstShipCountry">Pays</label> <select id="lstShipCountry" name="lstShipCountry"><% foreach (var c in Pos.Shared.Settings.Current.ShippingCountries) { %><option<%= c == ShipCountry ? " selected" : "" %>><%: c %></option><% } %></select></p>
            <p><asp:Label AssociatedControlID="txtShipPostalCode" runat="server" Text="Code postal" /> <asp:TextBox ID="txtShipPostalCode" runat="server" /></p>
        </div>
    </div>

    <div id="divCreateAccount" runat="server" class="account-management">
        <h2>Créer un compte (facultatif)</h2>
        <p><asp:Label AssociatedControlID="txtPassword" runat="server" Text="Mot de passe" /> <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <p><asp:Label AssociatedControlID="txtPasswordConfirm" runat="server" Text="Confirmer le mot de passe" /> <asp:TextBox ID="txtPasswordConfirm" runat="server" TextMode="Password" /></p>
    </div>

    <div id="divReferral" runat="server">
        <p><asp:Label AssociatedControlID="lstReferal" runat="server" Text="Comment nous avez-vous connus?" />
            <asp:DropDownList ID="lstReferal" runat="server"><asp:ListItem Text="" Value="" /></asp:DropDownList>
            <asp:Label AssociatedControlID="txtReferal" runat="server" Text="Autre" /> <asp:TextBox ID="txtReferal" runat="server" /></p>
    </div>

    <p><asp:Label AssociatedControlID="txtComment" runat="server" Text="Notes et commentaires" /><br />
        <asp:TextBox ID="txtComment" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>

    <div id="rowSummaryShip">Livraison par la poste.</div>

    <asp:Button ID="cmdComplete" runat="server" Text="Continuer vers le paiement" OnClick="cmdComplete_Click" />
</asp:Content>
