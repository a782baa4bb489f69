using System.IO;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using Oblelor.Api;
using Oblelor.Controllers.PaymentPage;
using WebSite;

namespace Oblelor.Modules.Payment
{
    /// <summary>
    /// ajax/payment/pay: the payment page's script posts the payment (PaymentMethodAndCard in JSON);
    /// answers the payment view: where to go once the order is paid, else the reason (400) and the order left to pay.
    /// </summary>
    public class ApiPayment : ApiBaseJson, IRequiresSessionState
    {
        public override string HandlerPath => "ajax/payment/pay";

        public override object _ProcessRequest(HttpContext context)
        {
            var payment = JsonConvert.DeserializeObject<PaymentMethodAndCard>(new StreamReader(context.Request.InputStream).ReadToEnd()) ?? new PaymentMethodAndCard();
            var view = new PaymentPageController(SessionVariable.CurrentOrder, Db, Settings).Pay(payment);
            if (view.Order != null)
            {
                SessionVariable.CurrentOrder = view.Order;
            }
            if (view.Error != null)
            {
                context.Response.StatusCode = 400;
            }
            return view;
        }
    }
}
