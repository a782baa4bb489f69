/*
 * When constructed, registers a scheduler handler that e-mails the customer the CartAbandonBody
 * text, with the site and cart addresses in it, while the order named by the work item still waits
 * for payment.
 */
using System.Linq;
using Pos.Shared;
using WebSite;

namespace Oblelor.Shipping
{
    /// <summary>The e-mail that reminds a customer of a cart left before payment (work items SendEmailCartAbandon, data: the order's id).</summary>
    public class AbandonCartEmail
    {
        public const string Action = "SendEmailCartAbandon";

        public AbandonCartEmail(Scheduler scheduler)
        {
            scheduler.Register(Action, Send);
        }

        private static void Send(ScheduleItem item)
        {
            var cart = InternetOrder.Select(Util.StrToInt(item.Data));
            // Nothing is sent when the order is gone, has moved past waiting for payment or has no
            // lines, nor when the customer has no e-mail address.
            if (cart == null || cart.Status != InternetOrderStatus.WaitingPayment || !cart.Lines.Any())
            {
                return;
            }
            var customer = GlobalDb.DefaultNotNull.Customers.Get(cart.IdCustomer);
            if (!string.IsNullOrWhiteSpace(customer?.Email))
            {
                SendEmail.Send(customer.Email, Translation.GetText("CartAbandonSubject"),
                    string.Format(Translation.GetText("CartAbandonBody"), Settings.Current.WebSite + OnlineCart.GetCartUrl()));
            }
        }
    }
}
