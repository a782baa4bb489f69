/*
 * Renders the order confirmation page and emits purchase tracking scripts. Page_Load shows the
 * confirmation text kept in session. When that text is missing it falls back to the customer's
 * last completed online order and exposes that order to script as _order. Page_PreRender reads
 * SessionVariable.LastCompletedOrder and, if it is set, AddTrackingCode registers a startup script
 * for each configured service: a Google purchase event, the Facebook pixel and a Google Ads
 * conversion.
 */
using Oblelor;
using Oblelor.Modules.Google;
using Pos.Shared;
using System;
using System.Globalization;
using System.Linq;
using WebSite;

public partial class fr_Confirmation : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        this.lblLastOrderConfirmation.Text = (string)Session["LastOrderConfirmation"];
        if (string.IsNullOrWhiteSpace(lblLastOrderConfirmation.Text))
        {
            //If page reload or for some reason, it has been lost from session
            var lastOrder = InternetOrder.Select(SessionVariable.CurrentCustomer?.LastCompletedOrderOnline ?? 0);
            if (lastOrder != null)
            {
                lblLastOrderConfirmation.Text = lastOrder.DownloadInvoice();
                Page.RegisterJavascriptVariable("_order", lastOrder);
            }
        }

        ClientScript.SetBodyClass("page-confirmation");
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        var order = SessionVariable.LastCompletedOrder;
        if (order == null)
            return;

        AddTrackingCode(order);
    }

    /// <summary>
    /// Each script is registered under its own key, so registering the same key twice in a request
    /// emits it once. Any exception is caught and logged, so tracking problems never fail the page.
    /// </summary>
    private void AddTrackingCode(InternetOrder order)
    {
        try
        {
            Settings Current = Settings.Current;

            if (Current.IsGoogleConfigured)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "google_purchase_event",
                    string.Format(CultureInfo.InvariantCulture,
@"gtag(""event"", ""purchase"", {{
    transaction_id: {0},
    value: {1},
    currency: '{2}',
    tax: {3},
    shipping: {4},
    coupon: ""{5}"",
    items: {6}
}});", order.Id,
                                       order.Total,
                                       order.Currency,
                                       order.Taxes,
                                       order.ShippingCost,
                                       order.PromoCodes?.FirstOrDefault(),
                                       Util.SerializedJsonNoDefault(GoogleProductList.GetGoogleProducts(order, GlobalDb.DefaultNotNull.Categories, Current.LangDefault))),
                                       addScriptTags: true);
            }

            //Facebook
            if (!string.IsNullOrWhiteSpace(Current.FacebookPixel))
            {
                // Total is formatted with the invariant culture for the same reason: 1234.5 must
                // not become 1234,5 in a comma-decimal culture.
                ClientScript.RegisterStartupScript(GetType(), "fbpixelPurchase",
                    $"fbq('track', 'Purchase', {{ value: {order.Total.ToString(CultureInfo.InvariantCulture)}, currency:'{order.Currency}' }});", true);
            }

            //Google Adword
            if (!string.IsNullOrWhiteSpace(Current.GoogleAdsConversionId) && !string.IsNullOrWhiteSpace(Current.GoogleAdsConversionLabel))
            {
                // Sent only when both the conversion id and the label are set, since send_to joins
                // them as id/label.
                ClientScript.RegisterStartupScript(GetType(), "GoogleTag",
$@"gtag('event', 'conversion', {{
    send_to: '{Current.GoogleAdsConversionId}/{Current.GoogleAdsConversionLabel}',
    transaction_id: {order.Id},
    value: {order.Total.ToString(CultureInfo.InvariantCulture)},
    currency: '{order.Currency}'
  }});", true);
            }
        }
        catch (Exception ex)
        {
            ExceptionLog.Log("Error in AddTrackingCode", ex);
        }
    }
}
