<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebSite.Fournisseur.PageSupplierIntranet" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<%@ Import Namespace="Pos.Shared" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Intranet fournisseur</title>
    <style><%= CssRule %></style>
</head>
<body>
    <h1>Intranet fournisseur</h1>
    <form id="form1" runat="server">
        <div id="divLogin" runat="server">
            <div id="divIdentification" runat="server">
                <label>Votre courriel <asp:TextBox ID="txtEmail" runat="server" TextMode="Email" /></label>
                <asp:Button ID="cmdIdentification" runat="server" Text="Continuer" OnClick="cmdIdentification_Click" />
            </div>
            <div id="divAuthentification" runat="server" visible="false">
                <div id="divIdentificationFailed" runat="server" visible="false">
                    <p>Aucun fournisseur n'a ce courriel.</p>
                    <asp:Button ID="cmdTryAnotherEmail" runat="server" Text="Essayer un autre courriel" OnClick="cmdTryAnotherEmail_Click" />
                </div>
                <div id="divIdentificationSuccess" runat="server" visible="false">
                    <p>Courriel : <%: Email %></p>
                    <div id="divEnterPassword" runat="server">
                        <label>Mot de passe <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label>
                        <asp:Button ID="cmdConnect" runat="server" Text="Connexion" OnClick="cmdConnect_Click" />
                    </div>
                    <div id="divInfoRequestPassword" runat="server">
                        <span id="lblIfPasswordLost" runat="server">Mot de passe oublié ?</span>
                        <asp:Button ID="cmdSendPassword" runat="server" Text="Recevoir un lien d'accès par courriel" OnClick="cmdSendPassword_Click" />
                    </div>
                    <asp:Button ID="cmdChangeEmail" runat="server" Text="Changer de courriel" OnClick="cmdChangeEmail_Click" />
                </div>
            </div>
        </div>
        <% foreach (var m in WebSite.UserMessage.GetMessages()) { %><div class="msg"><% if (m.Title != null) { %><b><%: m.Title %></b> <% } %><%: m.Text %></div><% } WebSite.UserMessage.ClearMessage(); %>
        <div id="divReport" runat="server" visible="false">
            <asp:Button ID="cmdLogOut" runat="server" Text="Déconnexion" OnClick="cmdLogOut_Click" />
            <asp:DropDownList ID="lstStore" runat="server" onchange="var q = new URLSearchParams(location.search); q.set('store', this.value); location.search = q.toString();" />
            <uc:DateRangePicker ID="ucDateRangePicker1" runat="server" />
            <table class="sssGrid">
                <thead>
                    <tr><th></th><th>Code fournisseur</th><th>Code</th><th>Produit</th><th>Inventaire</th><th>En traitement</th><th>Coût</th><th>Prix</th><th>Ventes</th><th>Retours + précommandes</th><th>Total des ventes</th></tr>
                </thead>
                <tbody><%= DataTableInvAndSales %></tbody>
            </table>
            <p>Ventes : <span id="nbSales"><%= NbSales %></span> articles, <span id="totalSales"><%= TotalSales.AmountToCurrency() %></span> (coût <%= TotalCost.AmountToCurrency() %>)</p>
            <p>Inventaire : <span id="invNbItems"><%= InvNbItemsStr %></span> articles, <%= InvTotalSales.AmountToCurrency() %> au prix de vente (coût <%= InvTotalCost.AmountToCurrency() %>)</p>
        </div>
    </form>
</body>
</html>
