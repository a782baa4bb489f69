<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="POSViewOrder.aspx.cs" Inherits="WebSite.POSViewOrder" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Commande</title>
    <style>body { font-family: sans-serif; font-size: 13px } table.lines, table.totals { border-collapse: collapse } table.lines td, table.lines th { padding: 3px 6px } table.totals td { padding: 2px 6px; text-align: right }</style>
    <asp:Literal ID="customCSS" runat="server" />
</head>
<body>
    <div class="header">
        <img id="logo" runat="server" alt="" />
        <div><%= HeaderText %></div>
        <% if (!string.IsNullOrEmpty(Tax1)) { %><div>TPS : <%: Tax1 %> &nbsp; TVQ : <%: Tax2 %></div><% } %>
    </div>
    <h1 id="divTitle" runat="server"></h1>
    <div>Date : <asp:Literal ID="lblOrderDate" runat="server" /> <% if (OrderId != null && OrderId != InvoiceNumber) { %>&nbsp; Commande : <%: OrderId %><% } %></div>
    <div><img id="imgBarcode" runat="server" alt="" /></div>
    <div class="address"><asp:Literal ID="lblBillingAddress" runat="server" /></div>
    <div class="delivery"><%= Delivery %></div>

    <table class="lines">
        <thead>
            <tr>
                <th>Qté</th>
                <th id="colCode" runat="server">Code</th>
                <th id="colBarCode" runat="server">Code à barres</th>
                <th id="colSupplierCode" runat="server">Code fournisseur</th>
                <th>Description</th>
                <th id="colAttrib1" runat="server" visible="false"></th>
                <th id="colAttrib2" runat="server" visible="false"></th>
                <th id="colAttrib3" runat="server" visible="false"></th>
                <th id="colVolume" runat="server" visible="false">Volume</th>
                <th id="colCost" runat="server" visible="false">Coût</th>
                <th id="colPrice" runat="server">Prix</th>
                <th id="colTotal" runat="server">Total</th>
                <th id="colTax" runat="server">Taxes</th>
            </tr>
        </thead>
        <tbody><asp:Literal ID="lblLines" runat="server" /></tbody>
    </table>
    <div>Articles : <asp:Literal ID="lblNbArticles" runat="server" /></div>

    <table class="totals">
        <tr id="rowTotalCost" runat="server" visible="false"><td>Coût total</td><td><asp:Literal ID="lblTotalCost" runat="server" /></td></tr>
        <tr id="rowSubTotalItem" runat="server"><td>Sous-total des articles</td><td><asp:Literal ID="lblSubTotalItem" runat="server" /></td></tr>
        <tr id="rowGlobalDiscount" runat="server"><td>Rabais</td><td><asp:Literal ID="lblGlobalDiscount" runat="server" /></td></tr>
        <tr id="rowPayWithPoints" runat="server"><td>Payé avec des points</td><td><asp:Literal ID="lblPayWithPoints" runat="server" /></td></tr>
        <tr id="rowPreparationFee" runat="server"><td>Frais de préparation</td><td><asp:Literal ID="lblPreparationFee" runat="server" /></td></tr>
        <tr id="rowTransport" runat="server"><td><%: TransportLabel %></td><td><asp:Literal ID="lblTransport" runat="server" /></td></tr>
        <tr id="rowSubTotal" runat="server"><td>Sous-total</td><td><asp:Literal ID="lblSubTotal" runat="server" /></td></tr>
        <tr id="rowtps" runat="server"><td>TPS</td><td><asp:Literal ID="lblTPS" runat="server" /></td></tr>
        <tr id="rowtvp" runat="server"><td>TVQ</td><td><asp:Literal ID="lblTVP" runat="server" /></td></tr>
        <tr id="rowTotal" runat="server"><td><b>Total</b></td><td><b><asp:Literal ID="lblTotal" runat="server" /></b></td></tr>
        <tbody id="tbodyPayment" runat="server"><%= RenderPaymentRows() %></tbody>
    </table>

    <div id="divPayment" runat="server"><h3>Paiement</h3><asp:Literal ID="lblPaymenetMode" runat="server" /></div>
    <div class="notes"><asp:Literal ID="lblNote" runat="server" /></div>
    <div class="receipts"><%= PaymentReceipts %></div>
    <div id="divSignature" runat="server" visible="false">
        <img id="imgSignature" runat="server" alt="" /><br />
        <asp:Label ID="lblSignatureName" runat="server" /> <asp:Label ID="lblSignatureDate" runat="server" />
    </div>
    <%= QrCode %>
    <div class="footer"><%= FotterText %></div>
</body>
</html>
