<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../POS_Caisse.aspx.cs" Inherits="WebSite.POS_Caisse" MasterPageFile="~/fr/MP.Master" Title="Caisse" %>
<script runat="server">
    static readonly string[] Countries = { "CA|Canada", "US|États-Unis" };
    static readonly string[] Provinces = { "|", "AB|Alberta", "BC|Colombie-Britannique", "PE|Île-du-Prince-Édouard", "MB|Manitoba", "NB|Nouveau-Brunswick",
        "NS|Nouvelle-Écosse", "NU|Nunavut", "ON|Ontario", "QC|Québec", "SK|Saskatchewan", "NL|Terre-Neuve-et-Labrador", "NT|Territoires du Nord-Ouest", "YT|Yukon" };

    // The options of a plain select, the one whose code is selected marked so.
    static string Options(string[] items, string selected)
    {
        var b = new System.Text.StringBuilder();
        foreach (var item in items)
        {
            var c = item.Split('|');
            b.Append("<option value=\"" + c[0] + "\"" + (string.Equals(c[0], selected, StringComparison.OrdinalIgnoreCase) ? " selected" : "") + ">" + HttpUtility.HtmlEncode(c[1]) + "</option>");
        }
        return b.ToString();
    }
</script>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Caisse</h1>
    <asp:ValidationSummary ID="ValidationSummary1" runat="server" />

    <h2>Vos coordonnées</h2>
    <p><asp:Label AssociatedControlID="fname" runat="server" Text="Prénom" /> <asp:TextBox ID="fname" runat="server" />
        <asp:RequiredFieldValidator runat="server" ControlToValidate="fname" ErrorMessage="Le prénom est requis." Text="*" /></p>
    <p><asp:Label AssociatedControlID="lname" runat="server" Text="Nom" /> <asp:TextBox ID="lname" runat="server" />
        <asp:RequiredFieldValidator runat="server" ControlToValidate="lname" ErrorMessage="Le nom est requis." Text="*" /></p>
    <p><asp:Label AssociatedControlID="email" runat="server" Text="Courriel" /> <asp:TextBox ID="email" runat="server" />
        <asp:RequiredFieldValidator runat="server" ControlToValidate="email" ErrorMessage="Le courriel est requis." Text="*" Display="Dynamic" />
        <asp:RegularExpressionValidator ID="rRegExEmail" runat="server" ControlToValidate="email" ErrorMessage="Le courriel n'est pas valide." Text="*" Display="Dynamic" /></p>
    <p><asp:Label AssociatedControlID="phone" runat="server" Text="Téléphone" /> <asp:TextBox ID="phone" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtCell" runat="server" Text="Cellulaire" /> <asp:TextBox ID="txtCell" runat="server" /></p>

    <h2>Adresse de facturation</h2>
    <p><asp:Label AssociatedControlID="txtAddress1" runat="server" Text="Adresse" /> <asp:TextBox ID="txtAddress1" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtAddress2" runat="server" Text="Adresse (suite)" /> <asp:TextBox ID="txtAddress2" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtCity" runat="server" Text="Ville" /> <asp:TextBox ID="txtCity" runat="server" /></p>
    <p><label for="lstProvince">Province</label> <select id="lstProvince" name="lstProvince"><%= Options(Provinces, Province) %></select></p>
    <p><label for="lstCountry">Pays</label> <select id="lstCountry" name="lstCountry"><%= Options(Countries, Country) %></select></p>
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
            <p><label for="lstShipProvince">Province</label> <select id="lstShipProvince" name="lstShipProvince"><%= Options(Provinces, ShipProvince) %></select></p>
            <p><label for="lstShipCountry">Pays</label> <select id="lstShipCountry" name="lstShipCountry"><%= Options(Countries, ShipCountry) %></select></p>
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
