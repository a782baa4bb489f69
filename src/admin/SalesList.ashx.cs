/*
 * Returns the rows of a sales list as JSON. It reads a date range, or a customer id that takes
 * priority over it, and loads the matching transactions. Each transaction passes a web-only filter
 * and a store-access check, then becomes a row of fourteen columns with an HTML payment summary
 * and any linked internet order. Reservations from FindReservations are then appended in the same
 * fourteen positions. The customer id and date range are never applied to the reservations.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.SessionState;
using WebSite;
using System.Data.SqlClient;

namespace WebSite.Admin
{	
	public class AjaxSalesListHandler: Oblelor.Api.ApiBaseJson, IReadOnlySessionState, IRequiresSessionState
	{
		public AjaxSalesListHandler() : base(true)
		{
		}

		public override string HandlerPath
		{
			get { return "admin/ajax/SalesList.axd"; }
		}

		public override object _ProcessRequest(HttpContext context)
		{
			DateTime DateStart;
			DateTime DateEnd;
			// The range comes from the request with a Custom default time frame; it is only used
			// when no customer id is given.
			AdminReportUtil.GetDateFromTo(context, out DateStart, out DateEnd, Oblelor.Admin.Api.Reports.AdminReportDefaultTimeFrame.Custom, true);

			List<Pos.Shared.Transaction> transactions;

			// A missing or non-numeric idCustomer falls back to 0, which selects the date-based
			// search.
			int customerId = Pos.Shared.Util.StrToInt(context.Request.QueryString["idCustomer"], 0);
			if (customerId != 0)
			{
				// Here the date range and the Sale type filter are not applied.
				transactions = Pos.Shared.Transaction.FindByCustomer(customerId);
			}
			else
			{
				transactions = Pos.Shared.Transaction.FindByDate(DateStart, DateEnd, Pos.Shared.TransactionType.Sale, null);
			}

			var json = new DataTableJsonResponseObject();
			json.aaData = new List<object[]>();

			// webonly is false when absent or unparsable, so every transaction is kept unless it
			// is explicitly requested.
			bool webOnly = Pos.Shared.Util.StrToBool(context.Request.QueryString["webonly"], false);

			foreach (Pos.Shared.Transaction transaction in transactions)
			{
				if (webOnly && !transaction.IsWeb) continue;

				// Sessions without access to all stores only see rows from stores they were
				// granted.
				if (!SessionVariable.HasAccessToAllStores && !SessionVariable.HasAccess (transaction.IdStore)) continue;

				// Builds one HTML line per payment method, then one per gift card, with currency
				// formatting from the current culture. The text stays empty when the transaction
				// has no payment.
				StringBuilder paymentText = new StringBuilder();
                var p = transaction.Payment;
                if (p != null)
                {
                    foreach (Pos.Shared.PaymentMethod method in p.Methods())
                    {
                        paymentText.AppendFormat("{0}: {1:c}<br>", Pos.Shared.PaymentModeUtil.ToString(method), p.Amounts[method]);
                    }
                    if (p.GiftCards != null)
                    {
                        foreach (Pos.Shared.GiftAmount giftCard in p.GiftCards)
                        {
                            paymentText.AppendFormat("Carte cadeau: #{0}: {1:c}<br>", giftCard.Number, giftCard.Amount);
                        }
                    }
                }

                Pos.Shared.InternetOrder internetOrder = null;
				if (transaction.IdInternetOrder != 0) 
				{
					internetOrder = Pos.Shared.InternetOrder.Select (transaction.IdInternetOrder);
					// An unset sent date (MinValue) is replaced in memory by the creation date so
					// the column gets a real time; nothing here saves it.
					if (internetOrder != null && internetOrder.DateClientSent == DateTime.MinValue)
						internetOrder.DateClientSent = internetOrder.DateCreated;
				}
		
				// Positions: 0 transaction id, 1 total, 2 customer name, 3 customer id, 4 web
				// flag, 5 transaction URL, 6 creation time, 7 combined taxes, 8 shipping, 9 store
				// name, 10 payment text, 11 order id, 12 order URL, 13 order sent time. Times are
				// converted to UTC before Unix time, and rows without an order get "" and 0.
				json.aaData.Add(new object[] {
                    transaction.Id,
					transaction.Total,
					Db.Customers.GetName(transaction.IdCustomer),
					transaction.IdCustomer,
					transaction.IsWeb,
					transaction.GetWebUrl(false),
					Pos.Shared.Util.DateTimeToUnixTime(transaction.DateCreated.ToUniversalTime()),
					transaction.Tax1 + transaction.Tax2,
					transaction.ShippingCost,
					Db.Stores.GetStoreName (transaction.IdStore),
					paymentText.ToString(),
					transaction.IdInternetOrder,
					internetOrder == null ? "": Pos.Shared.Util.GetWebUrl(transaction.IdInternetOrder, false),
					internetOrder == null ? 0: Pos.Shared.Util.DateTimeToUnixTime(internetOrder.DateClientSent.ToUniversalTime())
				});
			}

            //Add internet order that are not linked to a transactions.
			foreach (Pos.Shared.InternetOrder internetOrder in Pos.Shared.InternetOrder.FindReservations ())
			{
				// Reservations are filtered on SourceWeb rather than IsWeb.
				if (webOnly)
				{
					if (!internetOrder.SourceWeb) continue;
				}

 				if (!SessionVariable.HasAccessToAllStores && !SessionVariable.HasAccess (internetOrder.IdStore)) continue;

				if (internetOrder.DateClientSent == DateTime.MinValue) internetOrder.DateClientSent = internetOrder.DateCreated;
				// Reservation rows put 0 as the transaction id and empty strings as its URL and
				// date. Position 10 holds the raw PaymentMode instead of HTML text.
				json.aaData.Add(new object[] {
                    0,
					internetOrder.Total,
					Db.Customers.GetName(internetOrder.IdCustomer),
					internetOrder.IdCustomer,
					internetOrder.SourceWeb,
					"",
					"",
					internetOrder.Tax1 + internetOrder.Tax2,
					internetOrder.ShippingCost,
					Db.Stores.GetStoreName (internetOrder.IdStore),
					internetOrder.PaymentMode,
					internetOrder.Id,
					Pos.Shared.Util.GetWebUrl(internetOrder.Id, false),
					Pos.Shared.Util.DateTimeToUnixTime(internetOrder.DateClientSent.ToUniversalTime())
				});
			}

			return json;
		}
	}
}
