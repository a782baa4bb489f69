/*
 * Base page for public pages. It gives subclasses the default database and a cookie helper. When a
 * pixel is configured, it reports a checkout start to the Facebook pixel. It also sends visitors
 * of an already confirmed order to the confirmation page.
 */
using Oblelor.Database;
using Oblelor.Security;
using OblelorSecurity;
using Newtonsoft.Json;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite
{
    /// <summary> Use for all public web page to have access of the right session
    /// </summary>
    public class PublicPage : Page
    {
        protected Oblelor.IDatabase Db = Oblelor.GlobalDb.DefaultNotNull;

        /// <summary>
        /// Builds a new CookieManagement bound to the current request context on every access.
        /// </summary>
        protected CookieManagement CookieManagement => new CookieManagement(HttpContext.Current);

        protected void RegisterFacebookScriptInitCheckout(Pos.Shared.InternetOrder order)
        {
            if (!string.IsNullOrWhiteSpace(Pos.Shared.Settings.Current.FacebookPixel))
            {
                var meta = new
                {
                    num_items = order.NbItems,
                    value = order.SubTotalItem, //Total no taxes
                    currency = "CAD",
                    content_ids = order.Lines.Select(l => l.IdProduct).ToArray(),
                };
                // The anonymous object is serialized to JSON and passed inline to fbq. Registering
                // under the same type and the key "fbq" keeps the script to one copy per page.
                ClientScript.RegisterStartupScript(typeof(POS_Caisse), "fbq", "fbq('track', 'InitiateCheckout', " + JsonConvert.SerializeObject(meta) + ");", addScriptTags: true);
            }
        }

        /// <summary>
        /// Ensures the user will not have access to pages where they can modify the cart if the order is already paid
        /// </summary>
        /// <param name="order"></param>
        public void RedirectionToConfirmationIfOrderIsCompleted(Pos.Shared.InternetOrder order)
        {
            // Comparing with true makes a null order count as not confirmed, so no redirect
            // happens.
            if (order?.IsAlreadyConfirmed() == true)
            {
                Response.Redirect(OnlineCart.GetConfirmationUrl(null));
            }
        }
    }
}
