<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PayPalButton.aspx.cs" Inherits="WebSite.PayPalButton" %>
<!DOCTYPE html>
<html lang="<%= Lang %>">
<head><meta charset="utf-8" /><title>PayPal</title></head>
<body>
    <p>Montant : <span id="amount"><%= Amount %></span> $</p>
    <p id="address"><%: CustomerName %><br /><%: CustomerAddress %><br /><%: CustomerCity %> (<%: CustomerProvince %>) <%: CustomerZip %><br /><%: CustomerCountry %> <%: CustomerPhone %></p>
    <div id="paypal-button" data-env="<%= Env %>" data-client-token="<%: ClientToken %>" data-amount="<%= Amount %>"></div>
    <script>var _customerAddress = <%= CustomerAddressComplete ?? "null" %>;</script>
</body>
</html>
