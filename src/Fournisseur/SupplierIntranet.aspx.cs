/*
 * Runs a supplier portal page where a visitor identifies by email, signs in with a password, a
 * remembered cookie pair or an access token, then sees inventory and sales for the products the
 * session may access. Page_Load handles logout and fills the store list. Page_PreRender reads the
 * SupplierLoginSession kept in Session and either restarts identification or binds the report.
 * SetEmail finds the supplier and switches the identification and authentication panels. Login
 * marks the session authenticated, can write cookies, and calls BindData, which builds the table
 * rows as an HTML string and sums totals into public fields.
 */
using Oblelor.Admin.Api.Reports;
using Oblelor.Admin.Reports;
using Oblelor.Security;
using Pos.Admin.Api.Reports;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using static Pos.Shared.Category;

namespace WebSite.Fournisseur
{
    public partial class PageSupplierIntranet : PublicPage
    {
        /// <summary>
        /// Login state shared across postbacks; it is read from Session in Page_Load and stored
        /// back into Session by SetEmail only once a supplier matches the email.
        /// </summary>
        WebSite.Models.SupplierLoginSession _session;
        const string CookieName = "supplieremail";
        const string CookiePassword = "supplierpwd";
        /// <summary>
        /// Both cookies use this path, so logout must send them with the same path for the expired
        /// copies to replace them.
        /// </summary>
        const string Path = "/Fournisseur/";

        /// <summary>
        /// Table rows written by BindData; it stays null until a report is bound.
        /// </summary>
        public string DataTableInvAndSales;

        /// <summary>
        /// Report totals, reset and summed by BindData over the listed rows only; the page reads
        /// them after PreRender has bound the data.
        /// </summary>
        public decimal _NbSales;
        public decimal TotalCost;
        public decimal TotalSales;

        /// <summary>
        /// Inventory totals count only the in-stock quantity, which excludes quantities in process.
        /// </summary>
        public decimal InvNbItems;
        public decimal InvTotalCost;
        public decimal InvTotalSales;

        public string NbSales
        {
            get
            {
                return Util.DecimalToString(_NbSales, false);
            }
        }


        public string InvNbItemsStr
        {
            get
            {
                return Util.DecimalToString(InvNbItems, false);
            }
        }

        public string Email
        {
            get
            {
                // Null when there is no session.
                return _session?.Email;
            }
        }

        private string SupplierName
        {
            get
            {
                return _session?.Supplier?.Title;
            }
        }

        public string CssRule
        {
            get
            {
                // In the rows BindData writes, column 2 is the supplier code and column 3 the
                // product code, so exactly one of them is hidden: with DisplaySupplierCode true
                // the rule targets nth-child(3), otherwise nth-child(2).
                return string.Format(".sssGrid td:nth-child({0}), .sssGrid th:nth-child({0}) {{display: none}}", Settings.Current.DisplaySupplierCode ? 3 : 2);
            }
        }
        

        protected void Page_Load(object sender, EventArgs e)
        {
            // Null on a first visit or after the session is abandoned; PreRender treats null as
            // the start of identification.
            _session = Session["SupplierLoginSession"] as WebSite.Models.SupplierLoginSession;

            // Logout sends both cookies back already expired, then clears Request.Cookies so the
            // cookie fallback in PreRender cannot sign the user back in during this same request.
            if (Request.QueryString["action"] == "logout")
            {
                var cookie = new HttpCookie(CookieName);
                cookie.SameSite = SameSiteMode.Strict;
                cookie.Expires = System.DateTime.Today.AddDays(-1);
                cookie.Path = Path;
                Response.Cookies.Add(cookie);

                cookie = new HttpCookie(CookiePassword);
                cookie.SameSite = SameSiteMode.Strict;
                cookie.Expires = System.DateTime.Today.AddDays(-1);
                cookie.Path = Path;

                Response.Cookies.Add(cookie);
                Request.Cookies.Clear();
                Session.Abandon();
                Session.Clear();
            }

            // The list is shown only when there are several stores.
            lstStore.Visible = DatabaseInterface.IsMultipleStore;

            // The first entry has no numeric value; BindData reads the selection with a default of
            // 0, which means all stores.
            lstStore.Items.Add("Tous les magasins");
            foreach (var store in Db.Stores.ActiveStores)
                lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));

            // The store filter comes from the query string, not from the posted list; with no
            // store parameter the value is null and the all-stores entry stays selected.
            lstStore.SelectedValue = Request.QueryString["store"];

            // Translations are registered before Translation.Render, which outputs them for the
            // page.
            Translation.AddMultipleToPage(this, "CartPrice", "Supplier", "Cost");
            Translation.AddTextToPage(this, "CompanyName", Settings.Current.Name);
            Translation.AddTextToPage(this, "SupplierName", SupplierName??String.Empty);
            Translation.Render(Page);
        }

        protected void Page_PreRender(object sender, System.EventArgs e)
         {
            // Identification restarts when there is no session or when a token link is followed,
            // which discards an existing session.
            if (_session == null || Request.QueryString.Get("OnlineAccessToken") != null)
            {
                // Existing session returns from catalog => reset it user want to retry something

                _session = new WebSite.Models.SupplierLoginSession();
                divIdentification.Visible = true;

                string email;
                // An email in the query string takes precedence over the remembered email cookie.
                email = Request.QueryString["email"];
                if (!String.IsNullOrWhiteSpace(email))
                {
                    SetEmail(email);
                }
                else
                {
                    var cookie = Request.Cookies[CookieName];
                    if (cookie != null)
                    {
                        SetEmail(cookie.Value);
                        if (_session.Supplier != null)
                        {
                            cookie = Request.Cookies[CookiePassword];
                            // Automatic sign-in happens only when the password cookie equals the
                            // supplier's stored hash, as Login writes it; Login(true) renews both
                            // cookies for another year.
                            if (cookie != null && (cookie.Value == _session.Supplier.Password))
                                Login(true);
                        }
                    }
                }
            }
            else
            {
                // A known but unauthenticated session replays SetEmail to rebuild the panels for
                // its email; an authenticated one goes straight to the report.
                if (!_session.IsAutenticated)
                    SetEmail(_session.Email);
                else
                    BindData();
            }
        }

        protected void cmdIdentification_Click(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(txtEmail.Text))
            {
                SetEmail(txtEmail.Text);
            }
        }

        void SetEmail(string email)
        {
            // A blank email leaves the session and the panels unchanged.
            if( string.IsNullOrWhiteSpace(email))
                return;

            if (_session == null)
                _session = new WebSite.Models.SupplierLoginSession();

            _session.Email = email;
            divIdentification.Visible = false;
            divAuthentification.Visible = true;

            // When several suppliers share the email, only the first is used.
            _session.Supplier = Db.Categories.FindByEmail(email).FirstOrDefault();
            if (_session.Supplier == null)
            {
                divIdentificationFailed.Visible = true;
                divIdentificationSuccess.Visible = false;
            }
            else
            {
                divIdentificationFailed.Visible = false;
                divIdentificationSuccess.Visible = true;

                string accessToken;

                accessToken = Request.QueryString["OnlineAccessToken"];
                // The session is stored only once a supplier matches, which is what lets
                // cmdConnect_Click find it on the next postback.
                Session["SupplierLoginSession"] = _session;

                var tokenValid = accessToken != null && accessToken == _session.Supplier.OnlineAccessToken;
                // The header carries the token check result as "True" or "False".
                Context.Response.Headers.Add("X-Oblelor-Access-Token-Valid", tokenValid.ToString());
                if ( tokenValid )
                {
                    // A one-time link signs in without writing cookies and returns before the
                    // password panels are configured.
                    var onetime = Util.StrToBool(Request.QueryString["onetime"], false);

                    if (onetime)
                    {
                        Login(false);
                        return;
                    }

                    // With a valid token, the password posted next is saved as the new password by
                    // cmdConnect_Click.
                    divInfoRequestPassword.Visible = false;

                    if (_session.Supplier.Password == null)
                        lblIfPasswordLost.Visible = false;
                }
                else
                {
                    // A non-empty token that does not match abandons the session and shows an
                    // error that lists every supplier sharing the email, for example "A (x) & B
                    // (y)".
                    if (!String.IsNullOrWhiteSpace(accessToken))
                    {
                        var cats = Db.Categories.FindByEmail(email);
                        string err = null;
                        if (cats.Count > 1)
                            err = "Même courriel! :" + string.Join(" & ", cats.Select(c => c.Title + " (" + c.GetTypeStr() + ")"));

                        Session.Abandon();
                        UserMessage.AddMessage(MsgCategory.ERROR, "Erreur d'authentification", "Token invalide. " + err);
                    }

                    divInfoRequestPassword.Visible = true;

                    // A supplier with no password cannot type one, so only the request to receive
                    // an email remains.
                    if (_session.Supplier.Password == null)
                    {
                        divEnterPassword.Visible = false;
                        lblIfPasswordLost.Visible = false;
                    }
                }
            }

        }

        /// <summary>
        /// Only the email is cleared; the supplier found earlier stays on the session.
        /// </summary>
        protected void cmdTryAnotherEmail_Click(object sender, System.EventArgs e)
        {
            if(_session != null)
                _session.Email = null;

            divIdentification.Visible = true;
            divAuthentification.Visible = false;
        }

        protected void cmdSendPassword_Click(object sender, EventArgs e)
        {
            // Without a session the typed email is used for lookup, but the message always goes to
            // the supplier's stored address.
            var supplier = _session?.Supplier ?? Db.Categories.FindByEmail(txtEmail.Text).FirstOrDefault();
            if (supplier == null)
            {
                UserMessage.AddMessage(MsgCategory.INFORMATION, "Aucune entreprise avec le courriel " + txtEmail.Text);
                return;
            }

            // This communication type is the one GenericPage renders with a link carrying email
            // and OnlineAccessToken, which brings the supplier back through SetEmail's token path.
            var comm = Communication.Select( CommunicationType.SupplierInventoryAndSalesEmail);
            comm.SendSupplier( supplier, false);
            
            UserMessage.AddMessage(MsgCategory.INFORMATION, "Un courriel a été envoyé à " + supplier.Email);
        }

        protected void cmdConnect_Click(object sender, EventArgs e)
        {
            // The session has expired, so the visitor is sent back to restart identification.
            if (_session == null)
            {
                UserMessage.AddMessage(MsgCategory.WARNING, "Session expiré");
                Response.Redirect("./");
                return;
            }

            // A matching token in the URL means a password is being set: the typed text is stored
            // as a salted MD5 hash, saved, cookies are written, and the redirect drops the token
            // from the address.
            if (Request.QueryString["OnlineAccessToken"] != null && Request.QueryString["OnlineAccessToken"] == _session.Supplier.OnlineAccessToken)
            {
                // On met à jour le mot de passe 

                _session.Supplier.Password = UtilCrypto.ComputeMd5WithSalt(txtPassword.Text);
                _session.Supplier.Save();
                Login();

                Response.Redirect("./");

                return;
            }
            else if (_session.Supplier.Password == UtilCrypto.ComputeMd5WithSalt(txtPassword.Text) )
            {
                Login();
                return;
            }

            UserMessage.AddMessage(MsgCategory.ERROR, "Mot de passe non correspondant " + _session.Email);
        }



        /// <summary>
        /// Cookies are written unless the caller is the one-time token path.
        /// </summary>
        void Login( bool setCookie = true)
        {
            _session.IsAutenticated = true;

            if (setCookie)
            {
                var cookie = new HttpCookie(CookieName, _session.Email);
                cookie.SameSite = SameSiteMode.Strict;
                cookie.Path = Path;
                cookie.Expires = System.DateTime.Today.AddYears(1);
                this.Context.Response.Cookies.Add(cookie);

                // The cookie holds the stored hash, not the typed text, because PreRender compares
                // it directly with Supplier.Password.
                cookie = new HttpCookie(CookiePassword, _session.Supplier.Password);
                cookie.SameSite = SameSiteMode.Strict;
                cookie.Path = Path;
                cookie.Expires = System.DateTime.Today.AddYears(1);
                this.Context.Response.Cookies.Add(cookie);
            }

            // The login panel is hidden before the report is bound.
            divLogin.Visible = false;
            BindData();
        }

        /// <summary>
        /// Builds one HTML row per product that has activity, stock or is active, using sales and
        /// refunds in the request's date range and stock in the selected store, and adds each
        /// listed row into the totals.
        /// </summary>
        void BindData()
        {
            divReport.Visible = true;
            _NbSales = TotalSales = TotalCost = InvNbItems = InvTotalSales = InvTotalCost = 0; // Login then PreRender both bind on the sign-in post
            cmdLogOut.Text = "Déconnexion " + SupplierName;

            var sb = new StringBuilder();

            // The date range comes from the request and defaults to this month.
            WebSite.Admin.AdminReportUtil.GetDateFromTo(Context, out var fra, out var til, AdminReportDefaultTimeFrame.ThisMonth, true);

            var idStoreFilter = Util.StrToInt(lstStore.SelectedValue, 0);
            // GetSales per product
            var salePerProducts = SaleStats.GetTotalStatsBetween(fra, til.AddDays(-1));
            var qtySold = new Dictionary<int, decimal>();
            var totalSales = new Dictionary<int, decimal>();
            foreach (var sale in salePerProducts)
            {
                if (idStoreFilter == 0 || sale.IdStore == idStoreFilter)
                {
                    Util.AddToDictionary(qtySold, sale.IdProduct, sale.Qty);
                    Util.AddToDictionary(totalSales, sale.IdProduct, sale.Total);
                }
            }

            // The same store predicate is reused for every inventory sum below.
            Func<ProductInventory, bool> istoreFilter = (r) => { return idStoreFilter == 0 || r.IdStore == idStoreFilter; };

            // Retours
            var transactions = Transaction.FindByDate(fra, til, TransactionType.CustomerRefund, idStoreFilter == 0 ? null : new[] { idStoreFilter });
            var returnQtyPerProduct = new Dictionary<int, decimal>();
            foreach (var transaction in transactions) 
            {
                // Lines must be loaded before a refund's quantities can be read.
                transaction.LoadLines();
                foreach (var line in transaction.Lines)
                    Util.AddToDictionary(returnQtyPerProduct, line.IdProduct, line.Qty);
            }


            // Get all stocks and prices
            var prods = Product.FindAll(false).Where(p => _session.HasAccessTo(p));

            foreach (var prod in prods)
            {
                decimal qtyInStock = 0, qtyInProcess = 0, qtyInPreOrder =0;

                if (prod.Inventories != null)
                {
                    // Each inventory adds its stock or transfer quantity minus the quantity in
                    // process, floored at zero: 10 and 3 give 7, while 2 and 5 give 0 rather than
                    // -3.
                    qtyInStock = prod.Inventories.Values.Where(istoreFilter).Sum(i => Math.Max(0, i.QtyInStockOrInTransfer - i.QtyInProcess));
                    qtyInProcess = prod.Inventories.Values.Where(istoreFilter).Sum(i => Math.Max(0, i.QtyInProcess));
                    qtyInPreOrder = prod.Inventories.Values.Where(istoreFilter).Sum(i => Math.Max(0, i.QtyOrdered));
                }

                returnQtyPerProduct.TryGetValue(prod.Id, out var qtyReturn);
                qtySold.TryGetValue(prod.Id, out var qtySale);
                totalSales.TryGetValue(prod.Id, out var totalSale);

                // A product with no sales, returns or stock that is also inactive gets no row.
                if (qtySale != 0 || qtyReturn != 0 || qtyInStock != 0 || qtyInProcess != 0 || qtyInPreOrder != 0 || prod.Active)
                {
                    string cssNotActive = null;
                    // A status other than Regular or Planned puts the class on the first image.
                    if (prod.Status != ProductStatus.Regular && prod.Status != ProductStatus.Planned)
                        cssNotActive = "not-active";

                    string cssNoRenewal = null;
                    string plageActivProductDisplay = null;
                    // An availability date later than one month ago is shown; an older one puts
                    // the class on the calendar image instead.
                    if( prod.AvailableAt > DateTime.Now.AddMonths(-1))
                    {
                        plageActivProductDisplay = UtilWeb.DateToString(prod.AvailableAt);
                    }
                    else                    
                        cssNoRenewal = "not-active";

                    // Returns are reduced by the pre-ordered quantity and floored at zero: returns
                    // 5 with pre-order 2 give 3, returns 1 with pre-order 4 give 0.
                    qtyReturn = Math.Max(0, qtyReturn - qtyInPreOrder);

                    // Column order: icons, supplier code, code, title, stock, in process, cost,
                    // price, quantity sold, returns followed by " + pre-order" when there is any,
                    // then total sales.
                    sb.AppendFormat("<tr data-id='{0}'><td>\r\n<img src=\"/images/pos/no-renewal.png\" class=\"img-renewal {1}\">\r\n<img src=\"/images/pos/calendar.png\" class=\"img-date-planned {2}\"><span class='lbl-date-planned'>{3}</span>\r\n</td>\r\n<td>{4}</td>\r\n<td>{5}</td>\r\n<td>{6}</td>\r\n<td>{7}</td><td>{8}</td><td>{9:f2}</td><td>{10:f2}</td>\r\n<td>{11}</td><td>{12} {13}</td><td>{14}</td></tr>",
                        prod.Id,
                        cssNotActive,
                        cssNoRenewal,
                        plageActivProductDisplay,
                        prod.CodeSupplier,
                        prod.Code,
                        prod.TitleFull,
                        Util.DecimalToString( qtyInStock, false),
                        qtyInProcess,
                        prod.CostMaterial,
                        prod.Price,
                        Util.DecimalToString( qtySale, false),
                        Util.DecimalToString( qtyReturn, false),
                        qtyInPreOrder > 0 ? " + " + qtyInPreOrder : null,
                        Util.AmountToString( totalSale, true));


                    // Sales cost uses the product's current CostMaterial times the quantity sold.
                    _NbSales += qtySale;
                    TotalSales += totalSale;
                    TotalCost += (qtySale * prod.CostMaterial);

                    // Inventory value uses the in-stock quantity only, at current price and cost.
                    InvNbItems += qtyInStock;
                    InvTotalSales += (qtyInStock * prod.Price);
                    InvTotalCost += (qtyInStock * prod.CostMaterial);
                }
            }

            DataTableInvAndSales = sb.ToString();

        }

        protected void cmdLogOut_Click(object sender, EventArgs e)
        {
            // The redirect carries action=logout so the next Page_Load expires both cookies.
            Session.Abandon();
            Response.Redirect("/Fournisseur/?action=logout");
        }

        protected void cmdChangeEmail_Click(object sender, EventArgs e)
        {
            // Changing the email is a full logout.
            cmdLogOut_Click(sender, e);
        }
    }
}
