<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="paymentPage.aspx.cs" Inherits="WebSite.Fr.PaymentPage" MasterPageFile="~/fr/MP.Master" Title="Paiement" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <%= Pos.Shared.Translation.Render(this) %>
    <h1 id="title"></h1>
    <div id="order"></div>
    <p id="error" class="msg msg-Error"></p>
    <h2 id="modeTitle"></h2>
    <div id="modes"></div>
    <div id="card">
        <p><label id="lblName" for="cardName"></label> <input id="cardName" /></p>
        <p><label id="lblNumber" for="cardNumber"></label> <input id="cardNumber" /></p>
        <p><label id="lblMonth" for="cardMonth"></label> <input id="cardMonth" size="2" />
            <label id="lblYear" for="cardYear"></label> <input id="cardYear" size="4" />
            <label id="lblCvv" for="cardCvv"></label> <input id="cardCvv" size="4" /></p>
    </div>
    <p id="interac"></p>
    <iframe id="paypal" src="about:blank" style="display: none"></iframe>
    <p><label id="lblGift" for="giftNumber"></label> <input id="giftNumber" /> <button type="button" id="giftApply"></button></p>
    <p><button type="button" id="pay"></button></p>
    <script>
        (function () {
            if (!window._viewPayment) return;
            var t = _texts, $ = function (id) { return document.getElementById(id); };
            var labels = { title: 'CheckoutPayment', modeTitle: 'PaymentMode', lblName: 'CreditCardName', lblNumber: 'CreditCardNumber', lblMonth: 'Month',
                lblYear: 'Year', lblCvv: 'CVV', lblGift: 'GiftCard', giftApply: 'Apply', pay: 'Payment' };
            for (var id in labels) $(id).textContent = t[labels[id]];
            function selected() { var r = document.querySelector('input[name=mode]:checked'); return r ? _viewPayment.PaymentModes[r.value] : null; }
            function choose() {
                var mode = selected();
                $('card').style.display = mode && mode.NeedCard ? '' : 'none';
                $('interac').style.display = mode && mode.Method === 9 ? '' : 'none';
                $('paypal').style.display = mode && mode.Method === 8 ? '' : 'none';
                if (mode && mode.Method === 8) $('paypal').src = '/PayPalButton.aspx';
            }
            function show(view) {
                _viewPayment = view;
                $('order').innerHTML = '<p>' + t.Payment + ' ' + view.Order.IdStr + ' : <b id="toPay">' + view.TotalToPaid.toFixed(2) + ' $</b></p>'
                    + view.GiftCards.map(function (g) { return '<p>' + t.GiftCard + ' #' + g.Number + ' : -' + g.Amount.toFixed(2) + ' $</p>'; }).join('');
                $('modes').innerHTML = view.PaymentModes.map(function (m, i) {
                    return '<label><input type="radio" name="mode" value="' + i + '"' + (i === 0 ? ' checked' : '') + ' /> ' + m.Name + '</label> ';
                }).join('');
                $('interac').textContent = t.PaymentInteracTransferMsg_2 || '';
                Array.prototype.forEach.call(document.querySelectorAll('input[name=mode]'), function (r) { r.onchange = choose; });
                choose();
            }
            function send(payment) {
                $('error').textContent = '';
                fetch('/ajax/payment/pay', { method: 'POST', credentials: 'same-origin', body: JSON.stringify(payment) })
                    .then(function (r) { return r.json(); })
                    .then(function (view) {
                        if (view.RedirectUrl) { location.href = view.RedirectUrl; return; }
                        $('error').textContent = view.Error || '';
                        if (view.Order) show(view);
                    });
            }
            $('giftApply').onclick = function () { send({ GiftCardNumber: $('giftNumber').value }); };
            $('pay').onclick = function () {
                var mode = selected();
                if (!mode) return;
                send({ Method: mode.Method, Card: mode.NeedCard ? { Name: $('cardName').value, Number: $('cardNumber').value, Month: $('cardMonth').value, Year: $('cardYear').value, Cvv: $('cardCvv').value } : null });
            };
            if (window._payment) {
                var c = _payment.Card;
                $('cardName').value = c.Name; $('cardNumber').value = c.Number; $('cardMonth').value = c.Month; $('cardYear').value = c.Year; $('cardCvv').value = c.Cvv;
            }
            show(_viewPayment);
        })();
    </script>
</asp:Content>
