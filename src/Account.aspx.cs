/*
 * Shows a logged-in customer's account page. Page_Load takes the customer from session and
 * redirects to the login page with action=Account when there is none. It then loads that
 * customer's new internet orders and completed transactions into fields on every request. The
 * Reservations and CompletedOrders properties are read during rendering and turn those lists into
 * HTML tables, or null. The newsletter checkbox and identification control are filled only on the
 * first request, so posted edits survive; cmdModify_Click copies them back onto the same customer
 * object and saves it.
 */
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public partial class fr_Account : System.Web.UI.Page
{
    /// <summary>
    /// Read from session on every load, and the page redirects away when it is null, so the members
    /// below rely on it being set.
    /// </summary>
    Customer _customer;
    /// <summary>
    /// Refilled on every request, postbacks included, so the rendered table reflects data saved
    /// earlier in the same request.
    /// </summary>
    List<InternetOrder> _reservations;
    List<Transaction> _ordersHistory;

    protected string CustomerName
    {
        get { return _customer.Name; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            _customer = WebSite.SessionVariable.CurrentCustomer;
            // Response.Redirect ends the request by throwing ThreadAbortException, which the first
            // catch swallows, so a null customer is never dereferenced below.
            if (_customer == null || !WebSite.SessionVariable.IsLogged)
                Response.Redirect("Login.aspx?action=Account");

            // Binding only on the first request keeps the values the user posted from being
            // overwritten before the click handler reads them.
            if (!IsPostBack)
            {
                //Newsletter
                this.chkNewsletter.Checked = _customer.Newsletter;
                //Information
                this.ucIdentification.Bind(_customer);
            }

            //Load reservations
            _reservations = InternetOrder.FindByCustomer(_customer.Id, InternetOrderStatus.New);
            // The empty-list labels start visible and are hidden only when rows exist, which
            // matches the table properties returning null for empty lists.
            if (_reservations.Count > 0)
                this.lblNoReservations.Visible = false;

            //Load orders history
            _ordersHistory = Transaction.Find(_customer.Id);
            if (_ordersHistory.Count > 0)
                this.lblNoCompletedOrders.Visible = false;
        }
        catch (System.Threading.ThreadAbortException) { }
        catch (Exception ex)
        {
            // Logs the error, queues the message for the user, then rethrows so the request still
            // fails.
            ExceptionLog.Log("Error in Account page load", ex);
            WebSite.UserMessage.AddMessage(WebSite.MsgCategory.Error, ex.Message, "Error Account");
            throw;
        }
    }

    /// <summary>
    /// Builds the reservations table from the list loaded in Page_Load; each row links the order id
    /// to GetUrlEmail(true). It returns null for an empty list, so nothing renders beside the
    /// label.
    /// </summary>
    protected string Reservations
    {
        get
        {
            if (_reservations.Count > 0)
            {
                StringBuilder sb = new StringBuilder(@"<table class=table><thead>
        <tr>
          <th>#</th>
          <th>Date</th>
          <th>Total</th>
          <th>Status</th>
        </tr>
      </thead>
      <tbody>");
                foreach (var reservation in _reservations)
                {
                    sb.Append("<tr>");
                    sb.Append(string.Format(@"<td><a href=""{0}"">{1}</a></td>", reservation.GetUrlEmail(true), reservation.Id));
                    // The d and c formats use the current thread culture, so the date order and
                    // currency symbol follow the request's culture.
                    sb.Append(string.Format(@"<td>{0:d}</td>", reservation.DateClientSent));
                    sb.Append(string.Format(@"<td>{0:c}</td>", reservation.Total));
                    sb.Append(@"<td>" + reservation.StatusItems + "</td>");
                    sb.Append("</tr>");
                }
                sb.Append("</tbody></table>");
                return sb.ToString();
            }
            return null;
        }
    }

    /// <summary>
    /// Builds the completed orders table the same way, with a delivery column in place of status.
    /// It returns null when the history is empty.
    /// </summary>
    protected string CompletedOrders
    {
        get
        {
            if (_ordersHistory.Count > 0)
            {
                StringBuilder sb = new StringBuilder(@"<table class=table><thead>
        <tr>
          <th>#</th>
          <th>Date</th>
          <th>Total</th>
          <th>Livraison</th>
        </tr>
      </thead><tbody>");
                foreach (var transaction in _ordersHistory)
                {
                    sb.Append("<tr>");
                    sb.Append(string.Format(@"<td><a href=""{0}"">{1}</a></td>", transaction.GetWebUrl(true), transaction.Id));
                    sb.Append(string.Format(@"<td>{0:d}</td>", transaction.DateCreated));
                    sb.Append(string.Format(@"<td>{0:c}</td><td>", transaction.Total));
                    // A tracking link is written only when the code is non-null and all digits;
                    // for example, "123456" gets a link, while "AB12" or null leaves the cell
                    // empty.
                    if (transaction.ShippingTracking?.All(char.IsDigit) == true)
                    {
                        sb.Append("<a href=\"" + transaction.ShippingTrackingUrl + "\">" + transaction.ShippingTracking + "</a>");
                    }
                    sb.Append("</td></tr>");
                }
                sb.Append("</tbody></table>");

                return sb.ToString();
            }
            return null;
        }
    }

    /// <summary>
    /// Acts only when the page validators pass. It copies the newsletter choice and identification
    /// fields onto the session customer, stamps LastLogIn and Lang, then saves. Unlike Page_Load,
    /// errors are logged and shown to the user but not rethrown.
    /// </summary>
    protected void cmdModify_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.Page.IsValid)
            {
                _customer.Newsletter = this.chkNewsletter.Checked;

                // Runs before Hydrate copies the form fields, so the logged email is the one the
                // customer had before this edit.
                Pos.LogFile.Log("account-update", JsonConvert.SerializeObject(new
                {
                    _customer.Email,
                    _customer.Newsletter
                }));

                this.ucIdentification.Hydrate(_customer);
                _customer.LastLogIn = DateTime.Now;
                _customer.Lang = Translation.Lang;
                _customer.Save();

                WebSite.UserMessage.AddMessage(WebSite.MsgCategory.Msg, Translation.GetText("AccountUpdated", null));
            }
        }
        catch (System.Threading.ThreadAbortException) { }
        catch (Exception ex)
        {
            ExceptionLog.Log("Error in updating user", ex);
            WebSite.UserMessage.AddMessage(WebSite.MsgCategory.Error, ex.Message);
        }
    }
}
