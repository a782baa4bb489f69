/*
 * Builds the payment step. A PaymentPageController is made from the session's current order, the
 * default database and the current settings. It returns a view model that may redirect, replaces
 * the session order, and is handed to the browser as a JavaScript variable. Translated labels are
 * added first, and in debug runs a test card is sent too. Any exception is logged and the page
 * still renders.
 */
using Oblelor.Controllers.PaymentPage;
using Oblelor.Database;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Pos.Shared;
using Oblelor.Controllers.Caisse;

namespace WebSite.Fr
{
    public class PaymentPage : System.Web.UI.Page
    {
        private Settings _s;

        public PaymentPage()
        {
            _s = Settings.Current;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                ScriptManagerExtentions.SetBodyClass(this.ClientScript, "page-payment");
                Translation.AddMultipleToPage(this, "ExpirationDate", "ExpirationDateInvalid", "CreditCardNumberInvalid", "CheckoutPayment", "PaymentMode", "CreditCardName", "CreditCardNumber", "CVV", "Month", "Year", "GiftCard", "Apply", "Payment");

                // GetView receives true only on the first load, and false on postbacks.
                var vm = new PaymentPageController(SessionVariable.CurrentOrder, Oblelor.GlobalDb.DefaultNotNull, _s).GetView(!IsPostBack);
                // A redirect URL takes precedence over rendering the order.
                if (vm.RedirectUrl != null)
                    Response.Redirect(vm.RedirectUrl);
                if (vm.Order != null)
                {
                    // The returned order replaces the session copy, so the message below uses its
                    // values.
                    SessionVariable.CurrentOrder = vm.Order; //change amount for example
                    // The message gets the transfer email, the total formatted as currency and the
                    // order id.
                    Translation.AddToPage(Page, "PaymentInteracTransferMsg_2", _s.PaymentInteractEmail, vm.Order.TotalToPaid.ToString("c"), SessionVariable.CurrentOrder.IdStr);
                    UtilWeb.RegisterJavascriptVariable(this, "_viewPayment", vm);

                    #region For testing, send credit card
                    if (new Oblelor.RuntimeConfiguration().IsDebug)
                    {
                        var payment = new PaymentMethodAndCard();
                        payment.Card = new Gateway.CreditCard("Test card from Bambora", "4123450131003312", (DateTime.Now.Year + 1).ToString(), "12", "123");
                        UtilWeb.RegisterJavascriptVariable(this, "_payment", payment);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("PaymentPage", ex);
            }
        }
    }
}
