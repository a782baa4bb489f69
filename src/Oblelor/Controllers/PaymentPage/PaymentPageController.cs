using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Pos.Shared;
using WebSite;

namespace Oblelor.Controllers.PaymentPage
{
    /// <summary>
    /// The payment of the visitor's order: the view of the payment page, and the payment its script
    /// sends back. A card goes to the gateway; a mode paid later (Interac transfer, net 30 days), or
    /// gift cards covering the total, complete the order at once: it becomes New (paid, for the
    /// store to serve), the gift cards are debited, the customer gets the confirmation by e-mail.
    /// </summary>
    public class PaymentPageController
    {
        private static readonly PaymentMethod[] Cards = { PaymentMethod.CreditCardVisa, PaymentMethod.CreditCardMasterCard, PaymentMethod.CreditCardAmex };
        private static readonly PaymentMethod[] PaidLater = { PaymentMethod.InteracTransfer, PaymentMethod.InternalCredit };

        private readonly InternetOrder _order;
        private readonly IDatabase _db;
        private readonly Settings _settings;

        public PaymentPageController(InternetOrder order, IDatabase db, Settings settings)
        {
            _order = order;
            _db = db;
            _settings = settings;
        }

        /// <summary>
        /// The order read again with its products and prices (saved so when save is true), with the
        /// modes the settings offer; or where to go instead: the confirmation once the order is paid,
        /// the cart when it is empty, the checkout when it has no customer yet.
        /// </summary>
        public PaymentPageViewModel GetView(bool save)
        {
            var order = _order == null || _order.Id == 0 ? _order : InternetOrder.Select(_order.Id);
            if (order?.IsAlreadyConfirmed() == true)
            {
                return new PaymentPageViewModel { RedirectUrl = OnlineCart.GetConfirmationUrl(null) };
            }
            if (order == null || order.IsEmpty)
            {
                return new PaymentPageViewModel { RedirectUrl = OnlineCart.GetCartUrl() };
            }
            if (order.IdCustomer == 0)
            {
                return new PaymentPageViewModel { RedirectUrl = $"/{Translation.Lang}/POS_Caisse.aspx" };
            }
            order.Recalculate();
            if (save)
            {
                order.Save("payment page");
            }
            var modes = Cards.Take(_settings.AcceptPaymentAmex ? 3 : 2).ToList();
            if (!string.IsNullOrWhiteSpace(_settings.PaymentInteractEmail)) modes.Add(PaymentMethod.InteracTransfer);
            if (!string.IsNullOrWhiteSpace(_settings.PayPalApiPassword)) modes.Add(PaymentMethod.PayPal);
            if (_settings.AcceptPaymentNet30Days) modes.Add(PaymentMethod.InternalCredit);
            return new PaymentPageViewModel
            {
                Order = order,
                PaymentModes = modes.Select(m => new PaymentModeOption { Method = m, Name = Translation.GetText("Payment" + m, PaymentModeUtil.ToString(m)), NeedCard = Cards.Contains(m) }).ToList(),
                InteracTransferMessage = modes.Contains(PaymentMethod.InteracTransfer) ? InteracMessage(order) : null,
            };
        }

        private string InteracMessage(InternetOrder order) =>
            string.Format(Translation.GetText("PaymentInteracTransferMsg_2"), _settings.PaymentInteractEmail, order.TotalToPaid.ToString("c"), order.IdStr);

        /// <summary>
        /// Takes the payment: applies a gift card (completing the order once the cards cover it),
        /// charges a card through the gateway, or completes the order with a mode paid later.
        /// Answers the view with the reason when nothing was paid, the order left unpaid.
        /// </summary>
        public PaymentPageViewModel Pay(PaymentMethodAndCard payment)
        {
            var view = GetView(false);
            var order = view.Order;
            if (order == null)
            {
                return view;
            }
            if (!string.IsNullOrWhiteSpace(payment.GiftCardNumber))
            {
                var number = payment.GiftCardNumber.Trim();
                var info = GiftTransaction.GetGiftCardInfo(number);
                if (info == null || info.Balance <= 0 || order.GiftCards.Any(g => g.Number == number))
                {
                    view.Error = Translation.GetText("GiftCardInvalid");
                    return view;
                }
                order.GiftCards.Add(new GiftCard { Number = number, Amount = Math.Min(info.Balance, order.TotalToPaid) });
                order.Save("gift card " + number);
                if (order.TotalToPaid > 0)
                {
                    return GetView(false);
                }
                return Complete(order, PaymentMethod.GiftCard);
            }
            if (order.TotalToPaid == 0 && order.GiftCards.Any())
            {
                return Complete(order, PaymentMethod.GiftCard);
            }
            var mode = view.PaymentModes.FirstOrDefault(m => m.Method == payment.Method);
            if (mode == null || !mode.NeedCard && !PaidLater.Contains(mode.Method))
            {
                // PayPal is paid through its own button.
                view.Error = Translation.GetText("PaymentModeInvalid");
                return view;
            }
            if (mode.NeedCard)
            {
                try
                {
                    if (payment.Card == null)
                    {
                        throw new OblelorException(Translation.GetText("CreditCardNumberInvalid"));
                    }
                    var idTransaction = new Gateway.Bambora(_settings).Pay(payment.Card, order.TotalToPaid, order.IdStr);
                    Pos.LogFile.Log("orders", $"#{order.Id} card approved {idTransaction}");
                }
                catch (Exception ex)
                {
                    Pos.LogFile.Log("orders", $"#{order.Id} card not paid: {ex.Message}");
                    view.Error = ex.Message;
                    return view;
                }
            }
            return Complete(order, mode.Method);
        }

        private PaymentPageViewModel Complete(InternetOrder order, PaymentMethod method)
        {
            var toPay = order.TotalToPaid;
            order.Payments = new Payments { GiftCards = order.GiftCards.Select(g => new GiftAmount { Number = g.Number, Amount = g.Amount }).ToList() };
            if (order.GiftCards.Any())
            {
                order.Payments.Amounts[PaymentMethod.GiftCard] = order.GiftCards.Sum(g => g.Amount);
            }
            if (toPay > 0)
            {
                order.Payments.Amounts[method] = toPay;
            }
            order.PaymentMode = method.ToString();
            order.Status = InternetOrderStatus.New;
            order.DateClientSent = DateTime.Now;
            order.Save("paid " + method);
            foreach (var card in order.GiftCards)
            {
                new GiftTransaction { Number = card.Number, Amount = -card.Amount, IdCustomer = order.IdCustomer }.Save();
            }
            var customer = _db.Customers.Get(order.IdCustomer);
            customer.LastCompletedOrderOnline = order.Id;
            customer.Save();

            var html = order.DownloadInvoice();
            if (method == PaymentMethod.InteracTransfer)
            {
                html += "<p>" + InteracMessage(order) + "</p>";
            }
            HttpContext.Current.Session["LastOrderConfirmation"] = html;
            SessionVariable.LastCompletedOrder = order;
            SessionVariable.CurrentOrder = null;
            try
            {
                SendEmail.Send(customer.Email, string.Format(Translation.GetText("OrderConfirmationSubject"), order.IdStr), html);
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("confirmation e-mail of " + order.IdStr, ex);
            }
            return new PaymentPageViewModel { RedirectUrl = OnlineCart.GetConfirmationUrl(order) };
        }
    }
}
