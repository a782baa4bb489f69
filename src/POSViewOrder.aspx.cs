/*
 * Builds a printable HTML view, or on request a PDF download, of either a web order or a
 * point-of-sale transaction chosen by the query string. Page_Load checks the link, loads the
 * record and picks the columns, title, footer and addresses. It then hands off to
 * BindInternetOrder or BindTransaction, which fill the labels and build the item rows as HTML
 * text. The binders leave state in fields: totals, payments, delivery info, store and footnotes.
 * Page_Load and the render-time members (RenderPaymentRows, Delivery, QrCode) read that state
 * afterwards, so they only give useful output once Page_Load has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Oblelor.Products;
using Oblelor.Server.Reports.Pdf;
using Oblelor.Setup;
using Oblelor.Security;
using Pos.Shared;
using Oblelor;
using Oblelor.Server;
using Oblelor.Database;
using Oblelor.Interfaces;
using WebSite.Admin;

namespace WebSite
{
    public partial class POSViewOrder : PublicPage
    {
        /// <summary>
        /// Database handle used for store and attribute lookups; resolved once when the page
        /// instance is created.
        /// </summary>
        private readonly IDatabase _db = Oblelor.GlobalDb.DefaultNotNull;

        /// <summary>
        /// Inline style for a normal item row. Color is a const, so its value is fixed at compile
        /// time and these static initializers see it even though it is declared further down.
        /// </summary>
        private static string LineStyle = $"style=\"border-top: {Color}  1px solid;border-bottom: {Color} 1px solid;\"";
        /// <summary>
        /// Same row style with a green background; web-order lines marked Reserved use it instead
        /// of LineStyle.
        /// </summary>
        private static string LineStyleHighlight = $"style=\"border-top: {Color}  1px solid;border-bottom: {Color} 1px solid; background:#7de880\"";

        private const string Color = "#d0d0d0";

        /// <summary>
        /// Store whose header, footer, logo and QR code are printed. Page_Load falls back to the
        /// first active online store when no store was found, so it is set before the logo is
        /// assigned.
        /// </summary>
        private Store _store;
        /// <summary>
        /// Set from the order or transaction type during Page_Load. Delivery, QrCode and the footer
        /// choice read it.
        /// </summary>
        private TransactionType _transactionType;
        private DeliveryInfo _DeliveryInfo;
        private Address billingAddess;
        private Address shippingAddress;

        /// <summary>
        /// Payments shown by RenderPaymentRows. It is set for web orders, and for POS transactions
        /// only when the transaction is a Sales that is not a gift invoice; otherwise it stays
        /// null.
        /// </summary>
        private Pos.Shared.Payments _payement;
        /// <summary>
        /// Deposit amount treated as already paid. It comes from SecurityDepositMade on a web order
        /// or SecurityDepositUsed on a transaction, and is subtracted from the balance due.
        /// </summary>
        private decimal _securityDepositAsPaiement;
        private decimal _total;

        public string OrderId { get; private set; }
        public int IdStore { get; set; }

        /// <summary>
        /// Maps a print note's text to its footnote number. A note used by more than one line is
        /// printed once in the legend and referenced by a superscript on each of those lines.
        /// Numbers are assigned in order of first appearance.
        /// </summary>
        private Dictionary<string, int> footNotes = new Dictionary<string, int>();

        public string InvoiceNumber { get; private set; }

        /// <summary>
        /// Falls back to the translated "Shipping" label when no delivery info was loaded.
        /// </summary>
        public string TransportLabel => _DeliveryInfo?.Text ?? Translation.GetText("Shipping");

        public string Delivery
        {
            get
            {
                // Delivery markup is produced only for Sales or SalesOtherStore documents that
                // have delivery info.
                if (_DeliveryInfo == null || (_transactionType != TransactionType.Sales && _transactionType != TransactionType.SalesOtherStore))
                {
                    return null;
                }

                // No delivery block for NONE or Pickup; those options have no image to show.
                if (_DeliveryInfo.DeliveryOption == DeliveryOption.NONE || _DeliveryInfo.DeliveryOption == DeliveryOption.Pickup)
                {
                    return null;
                }

                StringBuilder sb = new StringBuilder();
                // Image file name is the enum name of the delivery option, e.g. an option named X
                // loads /images/delivery/X.png.
                sb.Append($"<div><img src=\"/images/delivery/{_DeliveryInfo.DeliveryOption}.png\"><br>{_DeliveryInfo.Text}</div>");

                // A non-zero pickup NIP is appended after the delivery text in its own inline
                // block, in bold monospace, so it stands beside the delivery icon.
                if (_DeliveryInfo.PickupNip != 0)
                {
                    sb.Append($"</div>\t" +
                              $"<div style=\"display: inline-block;padding:0 20px\">\t" +
                              $"{Translation.GetText("PickupNip")}<br/>\r\n\t\t\t" +
                              $"<code style=\"font-family: monospace;font-weight: bold\">{_DeliveryInfo.PickupNip}</code></div>" +
                              $"<div  style=\"display: inline-block\">");
                }

                return sb.ToString();
            }
        }

        public string QrCode
        {
            get
            {
                // QR code is shown only for sales or invoice types and only once a store is known.
                if (!_transactionType.IsSalesOrInvoice() || _store == null)
                {
                    return null;
                }

                // The QR target URL is stored per language; a blank value for the current language
                // disables the block.
                string containerQrCodeUrl = _store.QRCodeUrl[Translation.Lang];
                if (string.IsNullOrWhiteSpace(containerQrCodeUrl))
                {
                    return null;
                }

                var sb = new StringBuilder();
                sb.Append("<div style=\"text-align: center; clear:both\">");
                // The image comes from the site's /api/qrcode endpoint at 150 px. The target URL
                // is URL-encoded so it survives as a single query value.
                sb.Append(
                    "<img style=\"float:clear\" src=\"/api/qrcode?size=150&data=" + HttpUtility.UrlEncode(containerQrCodeUrl) +
                    "\">");
                // Under the image, a link to the same URL with the store's message as its text.
                sb.Append("<br><a href=\"" + containerQrCodeUrl + "\">" + _store.QRCodeMsg.Text + "</a>");
                sb.Append("</div>");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Utlisé dans le HTML
        /// </summary>
        public string TransactionTitle { get; private set; }

        /// <summary>
        /// HTML for the store's top text plus the supplier client number. Protected so the page
        /// template can emit it.
        /// </summary>
        protected string HeaderText;

        /// <summary>
        /// HTML footer text, set only for Sales documents with a non-empty footer.
        /// </summary>
        protected string FotterText;

        /// <summary>
        /// Card-terminal receipts joined by horizontal rules; left null unless the transaction has
        /// approved payment transactions and is not a gift invoice.
        /// </summary>
        protected string PaymentReceipts;

        private Customer oCustomer;

        /// <summary>
        /// Looks up the store by IdStore on every read; yields null when the store does not exist.
        /// </summary>
        public string Tax1 =>
            _db.Stores.Get(IdStore)?.Tax1;

        public string Tax2 =>
            _db.Stores.Get(IdStore)?.Tax2;

        /// <summary>
        /// True when the "highlight" query flag is set. BindInternetOrder then hides employee notes
        /// not marked visible to the customer, and hides the order's internal notes.
        /// </summary>
        private bool _visibleByCustomer;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Record id from the "id" query value; the parse default of 0 means no usable id, and
            // the page stops with a message.
            int idTrans = Util.StrToInt(Request.QueryString["id"], 0);
            
            if (idTrans == 0)
            {
                Response.Write("id not provided");
                return;
            }

            // PDF mode fetches this same page as HTML through the PDF service and streams the
            // result back as an attachment named after the id.
            if (Request.QueryString["filetype"] == "pdf")
            {
                // Rebuilds an absolute URL from the configured site address plus this request's
                // path and query, so the PDF service requests the public site.
                var url = new UriBuilder(new Uri(new Uri(Settings.Current.WebSite), Request.Url.PathAndQuery));

                // On enlève filetype de mon URL afin qu'elle s'affiche en mode web du côté du générateur de PDF
                var qs = HttpUtility.ParseQueryString(url.Query); 
                // Removing filetype makes the service's request take the HTML path; left in, that
                // request would enter this PDF branch again.
                qs.Remove("filetype");
                url.Query = qs.ToString();

                var pdfBytes = new PdfGeneratorFromMicroService().FromUri(url.Uri);

                Response.Clear();
                Response.ContentType = "application/pdf";
                Response.AddHeader("Content-Disposition", $"attachment;filename=\"{idTrans}.pdf\"");
                Response.OutputStream.Write(pdfBytes, 0, pdfBytes.Length);
                // Response.End stops the page here so no HTML is written after the PDF bytes.
                Response.End();
                return;
            }


            _visibleByCustomer = Util.StrToBool(Request.QueryString["highlight"], false);

            // Tax-code column appears only when the bulk module is enabled.
            colTax.Visible = Settings.Current.ModuleBulk;

            string pass = Request.QueryString["pass"];
            // A valid admin password in "pass" skips the link check; otherwise the "p" token must
            // match.
            if (string.IsNullOrWhiteSpace(pass) || !AdminMP.LoginFromPassword(pass))
            {
                // Expected token: the id plus the current day of the year is added as an integer,
                // turned to text, MD5-hashed, and the first 10 characters kept. For id 500 on day
                // 40, the text "540" is hashed. The token therefore matches only for the day it
                // was made for.
                if (Request.QueryString["p"] != Oblelor.Security.UtilCrypto.ComputeMd5((idTrans + DateTime.Now.DayOfYear).ToString()).Substring(0, 10))
                {
                    Response.Write("<h1>Le lien de cette transaction a expiré / Link expired</h1>");
                    return;
                }
            }

            string extraTransInfo = null;
            Category oSupplier = null;
            Bilingual footer = new Bilingual();

            Pos.Shared.Signature signature = null;

            try
            {

                // Initial column visibility from settings; the type-specific code below may
                // override each of these.
                colCode.Visible = Settings.Current.DisplayProductCode;
                colBarCode.Visible = Settings.Current.DisplayProductBarcode;
                colSupplierCode.Visible = Settings.Current.DisplaySupplierCode;

                // Store whose name goes into the browser title when several stores exist; replaced
                // by the order's or transaction's store.
                int idStoreForStamps = Settings.Current.IdStoreDefault;

                // With no "trans" parameter the id names a web order; any value of "trans"
                // switches to a POS transaction.
                if (Request.QueryString["trans"] == null)
                {
                    // C non précisé == commande internet SHIPPINGCART
                    InternetOrder oOrder = InternetOrder.Select(idTrans);
                    if (oOrder == null)
                    {
                        UserMessage.AddMessage(MsgCategory.ERROR, $"commande #{idTrans} non trouvé");
                        // Throwing sends control to the catch below, which logs the error; the
                        // page still renders with the header and any fields already set.
                        throw new Exception("lost invoice");
                    }

                    oCustomer = oOrder.Customer;
                    // Labels are translated in the order's language, not the viewer's.
                    Translation.Lang = oOrder.Lang;

                    _transactionType = oOrder.Type;
                    idStoreForStamps = oOrder.IdStore;

                    // An order whose store is missing falls back to the default store.
                    _store = Db.Stores.Get(oOrder.IdStore) ?? Db.Stores.Get(Settings.Current.IdStoreDefault);
                    switch (oOrder.Status)
                    {
                        case InternetOrderStatus.SHIPPINGCART:
                            TransactionTitle = Translation.GetText("ShippingCart");
                            break;
                        case InternetOrderStatus.COMPLETED:
                            TransactionTitle = $"{Translation.GetText("PurchaseOrder")}: {Translation.GetText("StatusComplete")}";
                            break;
                        case InternetOrderStatus.CANCELED:
                            TransactionTitle = $"{Translation.GetText("PurchaseOrder")}: {Translation.GetText("Deleted")}";
                            break;

                        default:
                            TransactionTitle = Translation.GetText("InternetOrderTitle");
                            break;
                    }

                    // Shipping address is set before BindInternetOrder runs, because that method
                    // prints it in the notes.
                    if (oOrder.IsShipping)
                    {
                        shippingAddress = oOrder.ShippingAddress;
                    }

                    // La commande ne comporte pas toujours une adresse, par exemple si on vient d'un panier
                    billingAddess = oOrder.GetBillingAddress();

                    // When the order's billing address has no street, the customer's billing
                    // address is used, but the region code and name are kept from the order.
                    if (this.billingAddess != null && string.IsNullOrWhiteSpace(this.billingAddess.Street1) && oCustomer != null)
                    {
                        var addressTemp = this.billingAddess;
                        this.billingAddess = oCustomer.GetBillingAddress();
                        this.billingAddess.RegionCode = addressTemp.RegionCode;
                        this.billingAddess.Region = addressTemp.Region;
                    }

                    signature = oOrder.Signature;

                    if (signature != null)
                    {
                        // The signature counts as valid only if the hash recomputed from the
                        // current order equals the hash stored when it was signed; a mismatch
                        // later shows the modified warning.
                        signature.IsValid = oOrder.ComputeSignatureHash() == signature.Hash;
                    }

                    BindInternetOrder(oOrder);

                    // Payments and total feed RenderPaymentRows; the reservation footer is used
                    // for web orders.
                    _payement = oOrder.Payments;
                    lblPaymenetMode.Visible = true;
                    _total = oOrder.Total;
                    footer = _store.PrintReservationBottom;
                }
                else
                {
                    Transaction trans = new Transaction(idTrans);
                    
                    #region customer

                    oCustomer = trans.Customer;

                    // Language comes from the customer, or, with no customer, from the supplier in
                    // the transaction extension, if one is set and found.
                    if (oCustomer != null)
                    {
                        Translation.Lang = oCustomer.Lang;
                        billingAddess = oCustomer.GetBillingAddress();
                    }
                    else if (trans.Ext != null && trans.Ext.IdSupplier != 0)
                    {
                        oSupplier = Db.Categories.Get(trans.Ext.IdSupplier);
                        if (oSupplier != null)
                        {
                            Translation.Lang = oSupplier.Lang;
                        }
                    }
                    #endregion

                    shippingAddress = trans.GetShippingAddress();

                    // Lines must be loaded before the column checks and BindTransaction read
                    // trans.Lines.
                    trans.LoadLines();

                    if (colSupplierCode.Visible)
                    {
                        // Supplier-code column is dropped when no line's product has a supplier
                        // code; with no lines at all, All is true and the column is also hidden.
                        if (trans.Lines.All(l => string.IsNullOrWhiteSpace(l.Product?.CodeSupplier)))
                        {
                            colSupplierCode.Visible = false;
                        }
                    }

                   
                    _store = Db.Stores.Get(trans.IdStore);
                    if (_store == null)
                    {
                        UserMessage.AddMessage(MsgCategory.ERROR, "Store not found / Magasin non trouvé #" + trans.IdStore);
                    }
                    // Default title from the type; the Sales case below can replace it for
                    // deposit-only sales.
                    TransactionTitle = TransactionTypeUtil.Title(trans.Type);

                    switch (trans.Type)
                    {
                        case Pos.Shared.TransactionType.Sales:

                            if (trans.IsSecurityDepositOnly)
                            {
                                TransactionTitle = Translation.GetText("SecurityDeposit");
                            }

                            if (!Settings.Current.DisplaySupplierCodeOnline)
                            {
                                colSupplierCode.Visible = false;
                            }

                            break;

                        case Pos.Shared.TransactionType.Return:
                        case Pos.Shared.TransactionType.Transfer:
                        case TransactionType.AccountPayable:
                        case TransactionType.SupplierOrder:
                        case Pos.Shared.TransactionType.Waste:
                        case Pos.Shared.TransactionType.Inventory:
                        case Pos.Shared.TransactionType.CostChange:
                            // For stock and supplier documents, prices and taxes give way to cost:
                            // payments, transport, taxes and total are hidden, and cost is shown.
                            divPayment.Visible = false;
                            rowTotalCost.Visible = true;
                            colCost.Visible = true;

                            rowTransport.Visible = rowtps.Visible = rowtvp.Visible = rowTotal.Visible = false;

                            // Affichage des commandes aux fournisseurs
                            if (trans.Type == TransactionType.SupplierOrder || trans.Type == Pos.Shared.TransactionType.Return)
                            {
                                // Supplier orders and returns use their own print settings for
                                // code, barcode, cost and volume columns.
                                colCode.Visible = Settings.Current.SupplierOrderPrintCode;
                                colBarCode.Visible = Settings.Current.SupplierOrderPrintBarCode;
                                if (!Settings.Current.SupplierOrderPrintCost)
                                {
                                    colCost.Visible = rowTotalCost.Visible = false;
                                    if (colTotal != null) colTotal.Visible = false;
                                }

                                if (colVolume != null) colVolume.Visible = Settings.Current.SupplierOrderPrintVolume;
                            }
                            else
                            {
                                colCode.Visible = colBarCode.Visible = true;
                            }

                            // Each attribute column is shown only when its sorting attribute is
                            // configured, and its header becomes the attribute's name.
                            if (colAttrib1 != null)

                            {
                                colAttrib1.Visible = Settings.Current.SortingDefaultAttrib != 0;
                                if (colAttrib1.Visible)
                                    colAttrib1.InnerText = _db.Attributs.Cache(Settings.Current.SortingDefaultAttrib)?.Name;
                            }

                            if (colAttrib2 != null)
                            {
                                colAttrib2.Visible = Settings.Current.SortingDefaultAttrib2 != 0;
                                if (colAttrib2.Visible)
                                    colAttrib2.InnerText = _db.Attributs.Cache(Settings.Current.SortingDefaultAttrib2)?.Name;
                            }

                            if (colAttrib3 != null)
                            {
                                colAttrib3.Visible = Settings.Current.SortingDefaultAttrib3 != 0;
                                if (colAttrib3.Visible)
                                    colAttrib3.InnerText = _db.Attributs.Cache(Settings.Current.SortingDefaultAttrib3)?.Name;
                            }

                            if (trans.Type == TransactionType.SupplierOrder)
                            {
                                // Supplier orders print no price column and no subtotal row.
                                colPrice.Visible = false;
                                rowSubTotal.Visible = false;
                            }

                            break;

                        default:
                            colSupplierCode.Visible = false;
                            break;
                    }

                    // BindTransaction runs after the column choices above, because it builds only
                    // the cells whose columns are visible.
                    BindTransaction(trans);

                    signature = trans.Ext?.Signature;

                    // Par défaut, les transactions sont valides
                    if (signature != null)
                    {
                        // POS signatures have no stored hash to compare, so they are always marked
                        // valid.
                        signature.IsValid = true;
                    }

                    _transactionType = trans.Type;

                    // Code pour les fournisseurs
                    if (trans.Type == Pos.Shared.TransactionType.CostChange || trans.Type == TransactionType.SupplierOrder || trans.Type == Pos.Shared.TransactionType.Return)
                    {
                        if (oSupplier == null)
                        {
                            // With no supplier from the extension, the first line whose cached
                            // product has a distributor that resolves to a category supplies it.
                            foreach (TransactionLine line in trans.Lines)
                            {
                                Product p = Product.Cache(line.IdProduct);
                                if (p != null)
                                {
                                    oSupplier = Db.Categories.Get(p.DistributorsEffective.FirstOrDefault());
                                    if (oSupplier != null) break;
                                }
                            }
                        }

                        if (oSupplier != null)
                        {
                            var s = new StringBuilder("<b>" + oSupplier.Title + "</b><br />");
                            s.Append(oSupplier.Address.TextToHtml());
                            if (!string.IsNullOrWhiteSpace(oSupplier.Phone))
                            {
                                s.Append("<br />Tel: " + oSupplier.Phone);
                            }

                            if (!string.IsNullOrWhiteSpace(oSupplier.Fax))
                            {
                                s.Append("<br />Fax: " + oSupplier.Fax);
                            }

                            // A customer on the transaction overwrites this label further down, so
                            // the supplier block stays only when there is no customer.
                            lblBillingAddress.Text = s.ToString();
                        }
                    }

                    idStoreForStamps = trans.IdStore;

                    if (trans.Type == Pos.Shared.TransactionType.Transfer)
                    {
                        // Transfers add the origin and destination store names to the title.
                        extraTransInfo = "<br>" + DatabaseInterface.GetStoreName(trans.IdStore) + " à " + DatabaseInterface.GetStoreName(trans.IdStoreTransferTo);
                    }

                    if (trans.Type == Pos.Shared.TransactionType.Sales && _store != null)
                    {
                        // Deposit-only sales use the reservation footer; other sales use the
                        // online or in-store footer depending on where the sale was made.
                        if (trans.IsSecurityDepositOnly)
                        {
                            footer = _store.PrintReservationBottom;
                        }
                        else
                        {
                            footer = trans.IsWeb ? _store.PrintBottomOnline : _store.PrintBottomInStore;
                        }
                    }

                    _securityDepositAsPaiement = trans.Ext?.SecurityDepositUsed ?? decimal.Zero;
                    _total = trans.Total;
                }
                // InvoiceNumber was set by the bind method; extraTransInfo is only non-null for
                // transfers.
                divTitle.InnerHtml = TransactionTitle + "  #" + InvoiceNumber + " " + extraTransInfo;

                // Browser title: site name, store name when several stores exist, and the heading
                // turned to plain text.
                Title = Settings.Current.Name + " " + (DatabaseInterface.IsMultipleStore ? DatabaseInterface.GetStoreName(idStoreForStamps) : null) + " " + divTitle.InnerHtml.HtmlToString(int.MaxValue);

                if (oCustomer != null)
                {
                    var sbCustomer = new StringBuilder();
                    if (!string.IsNullOrWhiteSpace(oCustomer.Company))
                    {
                        // Customer fields are HTML-encoded; the address HTML comes from ToHtml as
                        // it is.
                        sbCustomer.AppendFormat("<b>{0}</b><br />", HttpUtility.HtmlEncode(oCustomer.Company));
                    }

                    sbCustomer.AppendFormat("<b>{0}</b><br />", HttpUtility.HtmlEncode(oCustomer.NameWithoutCompany));

                    if (billingAddess != null)
                    {
                        sbCustomer.Append(billingAddess.ToHtml());
                    }

                    sbCustomer.AppendFormat("{0} {1}<br />", HttpUtility.HtmlEncode(oCustomer.Phone), HttpUtility.HtmlEncode(oCustomer.Cell));
                    sbCustomer.Append(HttpUtility.HtmlEncode(oCustomer.Email));

                    // Shipping address is added under its own heading after the contact details.
                    if (shippingAddress != null)
                    {
                        sbCustomer.Append($"<br><br><b>{Translation.GetText("Shipping")}</b><br />");
                        sbCustomer.Append(shippingAddress.ToHtml());
                    }

                    lblBillingAddress.Text = sbCustomer.ToString();
                }

                // Footer text only for Sales; the store check avoids reading footer text when no
                // store was found.
                if (_transactionType == Pos.Shared.TransactionType.Sales && !footer.IsEmpty)
                {
                    FotterText = _store == null ? "" : footer.Text.TextToHtml();
                }
            }
            catch (Exception ex)
            {
                $"POSViewOrderProcess Order #{idTrans}".Log(ex);
            }

            // Header runs after the try so it is built even when loading failed.
            HeaderText = _store == null ? "" : _store.PrintTop.TextToHtml();

            // Adds the client number the supplier uses for this account, when known.
            if (oSupplier != null && !string.IsNullOrWhiteSpace(oSupplier.ClientIdAtSupplier))
            {
                HeaderText += $"<br>#{oSupplier.ClientIdAtSupplier}";
            }

            // Ensures a store for the logo; after this, _store is not null for the rest of
            // Page_Load.
            if (_store == null)
            {
                _store = DatabaseInterface.GetActiveStoresOnline().First();
            }
            if (logo != null)
            {
                logo.Src = _store.UrlLogo;
            }

            // Pour customisation avec l'éditeur de style de mail
            // https://www.colordesigner.com/tools/email-html-to-template-builder
            if (customCSS != null)
            {
                // An optional custom stylesheet, if the file exists on disk, is embedded inline in
                // a style tag.
                string filePath = Server.MapPath("/css/oblelor-custom-invoice.css");
                if (System.IO.File.Exists(filePath))
                {
                    customCSS.Text = "<style>" + System.IO.File.ReadAllText(filePath) + "</style>";
                }
            }

            // Footnote legend: every shared print note follows the other notes, with its number,
            // e.g. "1 text".
            foreach (var fn in footNotes)
            {
                lblNote.Text += $"<br><sup>{fn.Value}</sup> {fn.Key}";
            }

            if (signature != null && divSignature != null)
            {
                // Shows the signature image, signer and date, and a warning when the hash check
                // failed.
                imgSignature.Src = Db.Settings.GetPictureUrlFullSize(signature.IdImage);
                lblSignatureName.Text = signature.Name;
                lblSignatureDate.Text = signature.Date.DateTimeToString();

                if (!signature.IsValid)
                {
                    lblSignatureDate.Text += $"<span id=sigMod><br>Modification depuis la signature</span>";
                }

                divSignature.Visible = true;
            }
        }

        /// <summary>
        /// Called while rendering, after Page_Load has set the payment, deposit, total and customer
        /// fields. Returns table rows, or null when there is neither a payment nor a deposit.
        /// </summary>
        protected string RenderPaymentRows()
        {
            if (_payement == null && _securityDepositAsPaiement == decimal.Zero)
            {
                return null;
            }

            var sb = new StringBuilder();

            if (_securityDepositAsPaiement != decimal.Zero)
            {
                sb.Append("<tr><td>" + Translation.GetText("SecurityDeposit") + "</td><td style=\"text-align: right\">" + Util.AmountToCurrency(_securityDepositAsPaiement) + "</td></tr>");
            }

            if (_payement != null)
            {
                // One row per payment method, with the amount recorded for that method.
                foreach (PaymentMethod pm in _payement.Methods())
                {
                    sb.Append("<tr><td>" + PaymentModeUtil.ToString(pm) + "</td><td style=\"text-align: right\">" + Util.AmountToCurrency(_payement.Get(pm)) + "</td></tr>");
                }
            }

            // No balance row when a credit/debit-note payment is present. With no payments at all
            // the comparison is null != true, which is true, so the row is shown.
            if (_payement?.Amounts.ContainsKey(PaymentMethod.CreditAndDebitNote) != true)
            {
                // Balance due = total minus paid minus deposit; e.g. total 100, payments 60,
                // deposit 20 gives 20.
                sb.Append("<tr><td><strong>" + Translation.GetText("BalanceDue") + "</strong></td><td style=\"text-align: right\">" + Util.AmountToCurrency(_total - (_payement?.Total ?? 0) - _securityDepositAsPaiement) + "</td></tr>");
            }

            if (oCustomer != null)
            {
                decimal credit = oCustomer.Credit;
                if (credit != 0)
                {
                    string note;
                    // Positive credit uses the positive message; a negative credit is negated so
                    // the message shows a positive amount.
                    if (credit > 0)
                    {
                        note = string.Format(Translation.GetText("CreditNotePositive1"), credit);
                    }
                    else
                    {
                        note = string.Format(Translation.GetText("CreditNoteNegative1"), -credit);
                    }

                    sb.Append("<tr><td><strong>" + note + "</strong></td></tr>");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Fills labels and item rows from a web order. Sets the ids, delivery info and deposit
        /// that Page_Load and the render-time members use later.
        /// </summary>
        private void BindInternetOrder(InternetOrder oOrder)
        {
            // For web orders the printed number and the order id are both the order's text id.
            InvoiceNumber = OrderId = oOrder.IdStr;
            IdStore = oOrder.IdStore;

            _DeliveryInfo = oOrder.GetDeliveryInfo();


            colSupplierCode.Visible = false;

            DateTime dOrderDate = oOrder.DateClientSent;

            // An unset client-sent date (MinValue) falls back to the last-modified date.
            if (dOrderDate == DateTime.MinValue)
            {
                dOrderDate = oOrder.DateModified;
            }
            lblOrderDate.Text = dOrderDate.ToString("yyyy/MM/dd");

            // A gift-card payment mode shows no mode text; the cards themselves are listed in the
            // notes.
            lblPaymenetMode.Text = oOrder.PaymentMode == PaymentMethod.GiftCard.ToString()
                ? string.Empty
                : PaymentModeUtil.ToString(oOrder.PaymentMode);

            // Notes (il y en a plusieurs...)
            // Dans l'ordre
            var sbNotes = new StringBuilder();
            // Notes are built in a fixed order: gift cards, messages, internal notes, shipping,
            // assignee, pickup info.
            if (oOrder.GiftCards != null)
            {
                foreach (var card in oOrder.GiftCards)
                {
                    sbNotes.AppendFormat(
                        $"<br>{Translation.GetText("GiftCard")} #{card.Number} {Translation.GetText("GlobalFor")} {card.Amount:c}<br>"
                    );
                }
            }

            if (oOrder.MessagesOrNotes != null)
            {
                foreach (MessageOrNote note in oOrder.MessagesOrNotes)
                {
                    // Customer messages are always shown, with the customer name as prefix.
                    if (note.IsCustomer)
                    {
                        sbNotes.Append("<br>" + HttpUtility.HtmlEncode(oOrder.Customer?.Name) + ":");
                        sbNotes.Append(HttpUtility.HtmlEncode(note.Text));
                    }
                    else if (note.IsVisibleToCustomer || !_visibleByCustomer)
                    {
                        sbNotes.Append("<br>" + note.Employee + ":");
                        sbNotes.Append(HttpUtility.HtmlEncode(note.Text));
                    }
                }
            }

            // Internal order notes appear only when the customer-view flag is off.
            if (!_visibleByCustomer)
            {
                sbNotes.Append("<br>");
                sbNotes.Append(HttpUtility.HtmlEncode(oOrder.Notes));
            }

            if (shippingAddress != null)
            {
                sbNotes.Append("<br>");
                sbNotes.Append("<b>" + Translation.GetText("Shipping") + "</b><br>");
                sbNotes.Append(shippingAddress.ToHtml());
                sbNotes.Append("<br />");
            }

            if (!string.IsNullOrWhiteSpace(oOrder.AssignedTo)) 
            {
                sbNotes.Append("<br>" + Translation.GetText("AssignTo") + ": <b>" + oOrder.AssignedTo + "</b><br>");
            }
            // In-store pickup orders add the configured pickup instructions, read from a private
            // JSON setting.
            if (oOrder.Delivery == DeliveryOption.BoutiqueEnLigne)
            {
                var note = Bilingual.FromJson(Settings.Current.GetPrivate("InStorePickupInfo"));
                if (!note.IsEmpty)
                {
                    sbNotes.Append("<br>" + Translation.GetText("PickupInStore") + ": " + note.Text);

                }
            }

            lblNote.Text = sbNotes.ToString();

            // Points and global discount rows appear only when non-zero, and are printed as
            // negative amounts.
            rowPayWithPoints.Visible = oOrder.AmountPayWithPoints != 0;
            lblPayWithPoints.Text = (-oOrder.AmountPayWithPoints).ToString("c");
            rowGlobalDiscount.Visible = oOrder.GlobalDiscount != 0;
            lblGlobalDiscount.Text = (-oOrder.GlobalDiscount).ToString("c");
            lblSubTotalItem.Text = oOrder.SubTotalItem.ToString("c");
            lblTransport.Text = oOrder.ShippingText;
            rowPreparationFee.Visible = oOrder.PreparationFee != 0;
            lblPreparationFee.Text = oOrder.PreparationFee.ToString("c");
            // Subtotal row appears only when it differs from the items subtotal, i.e. when fees or
            // discounts changed it.
            rowSubTotal.Visible = oOrder.SubTotal != oOrder.SubTotalItem;
            lblSubTotal.Text = oOrder.SubTotal.ToString("c");
            lblTotal.Text = oOrder.Total.ToString("c");
            if (lblNbArticles != null)
            {
                lblNbArticles.Text = Util.DecimalToString(oOrder.NbItems);
            }

            // Each tax row is shown only when that tax is non-zero.
            if (oOrder.Tax1 != 0)
            {
                lblTPS.Text = oOrder.Tax1.ToString("c");
            }
            else
            {
                rowtps.Visible = false;
            }

            if (oOrder.Tax2 != 0)
            {
                lblTVP.Text = oOrder.Tax2.ToString("c");
            }
            else
            {
                rowtvp.Visible = false;
            }

            // Products the catalog sort puts in order; lines with no product are left out of this
            // list.
            var productsInCart = new List<Product>(oOrder.Lines.Select(l => l.Product).Where(p => p != null));

            var sortedProducts = Product.Sort(productsInCart);

            var idProductSortingOrder = new Dictionary<int, int>();
            int index = 0;
            // Records each product's position in the sorted list, e.g. the third product gets
            // index 2.
            foreach (var p in sortedProducts)
            {
                idProductSortingOrder[p.Id] = index;
                index += 1;
            }

            // Tri par catégorie de premier niveau
            oOrder.Lines =
                oOrder.Lines
                    .OrderBy(l => GetLineCategoryTop(l.IdProduct, oOrder.Type))
                    .ThenBy(l =>
                    {
                        int i;
                        idProductSortingOrder.TryGetValue(l.IdProduct, out i);
                        return i;
                    })
                    .ToList();

            // Print notes are copied from the product before the row loop, because the footnote
            // look-ahead compares the notes of later lines.
            foreach (var l in oOrder.Lines)
            {
                // 240113 : Désormais la note d'impression est multi-lingues. Il reste un problème à gérer : Si la note de la commande n'est pas dans la langue du client courant
                //          Par exemple si on consulte les commandes en français, on veut tout de même pouvoir afficher la note de la bouteille de Lanson en anglais
                l.NotePrint = l.Product?.NotePrintWithCats;
            }

            string lastCat = null;

            var sbLines = new StringBuilder();

            foreach (OrderLine oLine in oOrder.Lines)
            {
                Product oProduct = oLine.Product;

                // Lines whose product code is DepotSecurite are not listed; the deposit shows in
                // the payment area instead.
                if (oProduct?.Code == "DepotSecurite")
                {
                    continue;
                }

                string catLeftTop = GetLineCategoryTop(oLine.IdProduct, oOrder.Type);

                // Category header row is written each time the top category changes, when that
                // setting is on.
                if (Settings.Current.InvoicePrintProductCategory && !string.IsNullOrWhiteSpace(catLeftTop) && lastCat != catLeftTop)
                {
                    sbLines.AppendFormat("<tr><td colspan=10><b>{0}</b></td></tr>", catLeftTop);
                    lastCat = catLeftTop;
                }

                sbLines.AppendFormat("<tr {0}>", oLine.Reserved ? LineStyleHighlight : LineStyle);

                sbLines.AppendFormat("<td align=middle>", "");

                // Reserved lines get a check mark before the quantity and the highlighted row
                // style.
                if (oLine.Reserved)
                {
                    sbLines.Append("<b>&check;</b> &nbsp; ");
                }


                sbLines.Append(oLine.Quantity);
                sbLines.Append("</td>");

                if (colCode.Visible)
                {
                    sbLines.AppendFormat("<td>{0}</td>", oProduct?.Code);
                }

                if (colBarCode.Visible)
                {
                    sbLines.AppendFormat("<td>{0}</td>", oProduct?.BarCode);
                }
                sbLines.Append("<td>");
                // A line with no title in the current language falls back to "#" plus its product
                // id.
                sbLines.Append(oLine.GetTitle(Translation.Lang) ?? ("#" + oLine.IdProduct));


                var specials = Oblelor.Products.ProductSpecification.SpecificationsToHtml(oLine.Specifications, Db.Specifications);
                if (specials != null)
                {
                    sbLines.Append(" (" + string.Join(", ", specials) + ")");
                }


                // Out-of-stock warning appears only when the line is not reserved, was not in
                // stock at order time, is not in stock now, and the stock value is negative.
                if (oProduct != null && !oLine.Reserved && !oLine.WasInStockAtTimeOfOrder && !oProduct.IsInStock(oOrder) && oProduct.InStockOrCanBeCreatedWithNegative < 0)
                {
                    sbLines.Append("<br><b>" + Translation.GetText("CartNotInStock") + "</b>");
                }

                if (oProduct != null && oProduct.IsPreOrder)
                {
                    sbLines.Append($" <span style=\"background-color:purple; color:white; padding:2px\">{Translation.GetText("PreOrder")} {oProduct.AvailableAt:d MMM}</span>");
                }

                if (oProduct != null && oProduct.CannotBeShipped)
                {
                    sbLines.Append("<br><b>" + Translation.GetText("CartNoShipping") + "</b>");
                }


                // Notes d'impression
                if (!string.IsNullOrWhiteSpace(oLine.NotePrint))
                {
                    // Footnote rule: a note already numbered gets its superscript. A note that a
                    // later line repeats is numbered now as count + 1. A note used only once is
                    // printed inline. For notes X, Y, X: X becomes 1 on both lines and Y is
                    // inline.
                    if (footNotes.ContainsKey(oLine.NotePrint))
                    {
                        sbLines.Append($"  <sup>{footNotes[oLine.NotePrint]}</sup>");
                    }
                    else if (
                        oOrder.Lines
                                .SkipWhile(
                                    l => l != oLine
                                )
                                
                                .Skip(1)
                                .Any(l => l.NotePrint == oLine.NotePrint)
                    )
                    {
                        footNotes[oLine.NotePrint] = footNotes.Count + 1;
                        sbLines.Append($"  <sup>{footNotes[oLine.NotePrint]}</sup>");
                    }
                    else
                    {
                        sbLines.Append("<br>");
                        sbLines.Append(oLine.NotePrint);
                    }
                }

                sbLines.Append("</td>");

                //Rabais
                if (oLine.Discount != 0 && oLine.Quantity != 0 && oLine.UnitPrice != 0)
                {
                    var ratio = oLine.Discount / (oLine.UnitPrice * oLine.Quantity);
                    sbLines.Append($"<td align=right style=\"color:red\">{oLine.UnitPrice:c} -{ratio:P0}</td>");
                    sbLines.Append($"<td align=right><del>{(oLine.UnitPrice * oLine.Quantity):c}</del> <span style=\"color:red;white-space:nowrap;\">{oLine.SubTotal:c}</span>");
                }
                else
                {
                    sbLines.Append($"<td align=right>{oLine.UnitPrice:c}</td>");
                    sbLines.Append($"<td align=right>{oLine.SubTotal:c}");
                }

                sbLines.Append("</td>");

                if (colTax.Visible)
                {
                    // Tax code comes from the product, or the default tax when the line has no
                    // product.
                    char taxCode = oProduct?.TaxCodeNotNull ?? Transaction.DefautTax;
                    sbLines.Append(RenderTaxCodeColumn(taxCode));
                }
                sbLines.Append("</td></tr>");
            }
            
            lblLines.Text = sbLines.ToString();

            
            var payments = oOrder.Payments;
            if (payments?.Stamps > 0)
            {
                // Stamps are turned into money by dividing by the exchange count and multiplying
                // by the exchange value.
                lblPaymenetMode.Text += $"<br> {Translation.GetText("CartStamps")} : {oOrder.Payments?.Stamps / Settings.Current.StampExchangeNb * Settings.Current.StampExchangeValue:C}";
            }

            // No payment area when the order has no payment mode.
            if (oOrder.PaymentMode == null)
            {
                divPayment.Visible = false;
            }

            // Deposit made on the order counts as already paid in RenderPaymentRows.
            _securityDepositAsPaiement = oOrder.SecurityDepositMade;

            if (oOrder.SecurityDepositMade != 0)
            {
                lblPaymenetMode.Text += "<br> " + Translation.GetText("SecurityDespositMade") + " : " + oOrder.SecurityDepositMade.ToString("C");
            }

            SetImageBarcode(oOrder.Barcode);
        }

        private void SetImageBarcode(string str)
        {
            // No-op when the template has no barcode image. The image comes from /api/barcode at a
            // fixed 180 by 20 size.
            if (imgBarcode != null)
            {
                imgBarcode.Src = "/api/barcode?data=" + str + "&width=180&height=20";
            }
        }

        /// <summary>
        /// Builds a table cell with "F" when the code's Tax1 rate is positive and "P" when Tax2 is;
        /// both gives "FP", neither an empty cell.
        /// </summary>
        private static string RenderTaxCodeColumn(char taxCode)
        {
            var sb = new StringBuilder();
            sb.Append("<td>");
            Tax tax = Tax.Select(taxCode);
            if (tax.Tax1 > 0)
            {
                sb.Append("F");
            }
            if (tax.Tax2 > 0)
            {
                sb.Append("P");
            }
            sb.Append("</td>");
            return sb.ToString();
        }

        /// <summary>
        /// Fills labels and item rows from a POS transaction. Columns and amounts depend on the
        /// type and on the "giftinvoice" query flag. Also sets the payments and the shared
        /// footnotes that Page_Load and RenderPaymentRows use.
        /// </summary>
        private void BindTransaction(Transaction trans)
        {
            IdStore = trans.IdStore;

            InvoiceNumber = trans.Id.ToString();
            // Transactions created from a web order keep a reference like C plus the order id.
            if (trans.IdInternetOrder != 0)
            {
                OrderId = $"C{trans.IdInternetOrder}";
            }

            _DeliveryInfo = trans.GetDeliveryInfo();

            // For non-sales lines with no price and no subtotal, the catalog price is filled in
            // memory so the row shows a price.
            foreach (var l in trans.Lines.Where(l => l.SubTotal == 0))
            {
                if (trans.Type != Pos.Shared.TransactionType.Sales && l.UnitPrice == 0)
                {
                    // Pour le PO, il n'indiquait pas le prix (le client ne veut pas que le fournisseur le voit)
                    Product p = Product.Cache(l.IdProduct);
                    if (p != null) l.UnitPrice = p.Price;
                }
            }

            lblOrderDate.Text = trans.DateCreated.ToString("yyyy/MM/dd");
            bool giftInvoice = Util.StrToBool(Request.QueryString["giftinvoice"], false);
            var customer = trans.Customer;


            // A gift invoice hides payment details, points and all amounts.
            if (giftInvoice)
            {
                lblPaymenetMode.Text = null;
            }
            else
            {
                if (trans.Payment != null)
                {
                    // One line per payment method with its amount to two decimals, then any
                    // deposit used and each gift card.
                    lblPaymenetMode.Text = string.Join("<br>", trans.Payment.Methods().Select(pm => $"{PaymentModeUtil.ToString(pm)}: {trans.Payment.Amounts[pm]:c2}"));

                    if (trans.Ext?.SecurityDepositUsed > 0)
                    {
                        lblPaymenetMode.Text += $"<br>{Translation.GetText("SecurityDeposit")}: {trans.Ext.SecurityDepositUsed:c}";
                    }

                    if (trans.Payment.GiftCards != null)
                    {
                        foreach (var giftCard in trans.Payment.GiftCards)
                        {
                            lblPaymenetMode.Text += $"<br>#{giftCard.Number}: {giftCard.Amount:c}";
                        }
                    }
                }
                else
                {
                    divPayment.Visible = false;
                }

                // Points lines only when points are enabled and a customer id is set. The balance
                // is before + granted - used, e.g. 100 + 10 - 30 = 80.
                if (Settings.Current.EnablePoints && trans.IdCustomer != 0)
                {
                    if (trans.Stamps != 0)
                    {
                        lblPaymenetMode.Text += $"<br>{Translation.GetText("PointsGranted")}: {trans.Stamps}";
                    }
                    if (trans.StampsUsed != 0)
                    {
                        lblPaymenetMode.Text += $"<br>{Translation.GetText("PointsSpended")}: {trans.StampsUsed}";
                    }
                    if (customer == null)
                    {
                        lblPaymenetMode.Text += $"<br>Client #{trans.IdCustomer} non trouvé!";
                    }
                    else
                    {
                        int tot = trans.StampsBalanceBefore + trans.Stamps - trans.StampsUsed;
                        lblPaymenetMode.Text += $"<br>{Translation.GetText("PointsBalance")}: {tot}";
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(trans.Employee))
            {
                // Label reads "served by" for sales and "prepared by" for other types.
                lblPaymenetMode.Text += "<br>" + (trans.Type == TransactionType.Sales
                                            ? Translation.GetText("ServedBy")
                                            : Translation.GetText("PreparedBy"))
                                                    + " " + trans.ServedByEmployeeBy;
            }

            if (!string.IsNullOrWhiteSpace(trans.BilledBy))
            {
                lblPaymenetMode.Text += "<br>" + Translation.GetText("BilledBy") + " " + trans.BilledBy;
            }

            if (lblNbArticles != null)
            {
                decimal nbArticles = trans.NbItems;
                // Returns count items as positive whole numbers per line: quantities -1 and -2.5
                // give 1 + 3 = 4.
                if (trans.Type == Pos.Shared.TransactionType.Return)
                {
                    nbArticles = trans.Lines.Sum(l => (int) Math.Ceiling(-l.Qty));
                }
                lblNbArticles.Text = Util.DecimalToString(nbArticles);
            }

            if (!giftInvoice)
            {
                rowPayWithPoints.Visible = trans.AmountPayWithPoints != 0;
                lblPayWithPoints.Text = (-trans.AmountPayWithPoints).ToString("c");
                rowGlobalDiscount.Visible = trans.GlobalDiscount != 0;
                lblGlobalDiscount.Text = (-trans.GlobalDiscount).ToString("c");

                var sub = trans.SubTotalItem;

                if (lblTotalCost != null)
                {
                    // Cost total over all lines; for returns and payables both cost and items
                    // subtotal are negated so they print as positive.
                    decimal subCost = trans.Lines.Sum(l => l.GetCostTotal(l.Product));

                    if (trans.Type == Pos.Shared.TransactionType.Return || trans.Type == TransactionType.AccountPayable)
                    {
                        subCost = -subCost;
                        sub = -sub;
                    }

                    lblTotalCost.Text = subCost.ToString("c");
                }

                lblSubTotalItem.Text = sub.ToString("c");
                rowPreparationFee.Visible = trans.PreparationFee != 0;
                lblPreparationFee.Text = trans.PreparationFee.ToString("c");
                // A configured carrier name replaces the shipping amount when shipping cost is
                // zero and carrier-specific display is on.
                if (customer != null && trans.ShippingCost == 0 && Settings.Current.CarrierSpecific && !string.IsNullOrWhiteSpace(customer.Carrier))
                {
                    lblTransport.Text = customer.Carrier;
                }
                else
                {
                    lblTransport.Text = trans.ShippingCost.ToString("c");
                }
                lblSubTotal.Text = trans.SubTotal.ToString("c");
                rowSubTotal.Visible = trans.SubTotal != trans.SubTotalItem;
                lblTotal.Text = trans.Total.ToString("c");
            }
            else
            {
                // Gift invoices show a fixed label instead of the total and hide the subtotal and
                // transport rows.
                lblTotal.Text = "Facture cadeau";
                rowSubTotal.Visible = false;
                rowSubTotalItem.Visible = false;
                rowTransport.Visible = false;
            }

            // Tax rows are hidden for gift invoices and for zero taxes.
            if (!giftInvoice && trans.Tax1 != 0)
            {
                lblTPS.Text = trans.Tax1.ToString("c");
            }
            else
            {
                rowtps.Visible = false;
            }

            if (!giftInvoice && trans.Tax2 != 0)
            {
                lblTVP.Text = trans.Tax2.ToString("c");
            }
            else
            {
                rowtvp.Visible = false;
            }

            var sb = new StringBuilder();
            decimal totalCost = 0;

            #region Triage des items en beaucoup de passes

            var productsInTransaction = new List<Product>(trans.Lines.Select(l => l.Product).Where(p => p != null));

            var settings = Settings.Current; //à moins qu'il y ait des fluctuations de Settings
            // && binds before ||, so lines are sorted when print sorting is on, or for a supplier
            // order grouped by brand.
            if (settings.InvoicePrintSort || trans.Type == TransactionType.SupplierOrder && settings.SupplierOrderPrintGroupByBrand)
            {
                // With a default sorting attribute: top category, then catalog sort position, as
                // in BindInternetOrder.
                if (settings.SortingDefaultAttrib != 0)
                {
                    var sortedProducts = Product.Sort(productsInTransaction);

                    var idProductSortingOrder = new Dictionary<int, int>();
                    int index = 0;
                    foreach (var p in sortedProducts)
                    {
                        idProductSortingOrder[p.Id] = index;
                        index += 1;
                    }

                    // Tri par catégorie de premier niveau
                    trans.Lines = trans.Lines.OrderBy(l => GetLineCategoryTop(l.IdProduct, trans.Type))
                                             .ThenBy(l =>
                                             {
                                                 int i;
                                                 idProductSortingOrder.TryGetValue(l.IdProduct, out i);
                                                 return i;
                                             })
                                             .ToList();
                }
                else
                {
                    // Otherwise lines with code "Note" go first (true sorts after false, and the
                    // order is descending), then by description.
                    trans.Lines = trans.Lines
                                     .OrderByDescending(l => l.ProductCode == "Note")
                                     .ThenBy(l => l.Desc) // Trie pour regrouper les produits ensembles. il est donc important que le nom du produit soit descriptif
                                     .ToList();
                }


            } 
            #endregion

            string lastCat = null;
            // Reservation id taken from the deposit line's description; stays 0 when no deposit
            // line was seen.
            int idSecurityDeposit = 0;

            foreach (var l in trans.Lines)
            {
                //240113 : Désormais la note d'impression supporte le multi-langue. il reste un problème à gérer : Si la note de la commande n'est pas dans la langue du client courant, 
                //         il va venir chercher celle qui est dans la bonne langue. Par exemple si on consulte les commandes en français, on veut tout de même pouvoir afficher la note du Lanson en anglais...
                l.NotePrint = l.Product?.NotePrintWithCats;
            }
                
            foreach (var line in trans.Lines)
            {
                // Supplier orders leave out zero-quantity lines.
                if (trans.Type == TransactionType.SupplierOrder && line.Qty == 0) continue;
               
                // Deposit lines with positive quantity are kept only if their subtotal is
                // positive; the digits in their description give the reservation id.
                if (line.ProductCode == "DepotSecurite" && line.Qty > 0)
                {
                    if (line.SubTotal <= 0)
                    {
                        continue;
                    }

                    idSecurityDeposit = Util.StrToInt(Util.NumberOnly(line.Desc));
                }

               
                string cat = GetLineCategoryTop(line.IdProduct, trans.Type);

                // Returns always get category headers; other types only when the setting is on.
                if (Settings.Current.InvoicePrintProductCategory || trans.Type == Pos.Shared.TransactionType.Return)
                {
                    if (!string.IsNullOrWhiteSpace(cat) && lastCat != cat)
                    {
                        sb.AppendFormat("<tr><td colspan=10><b>{0}</b></td></tr>", cat);
                        lastCat = cat;
                    }
                }

                Product oProduct = Product.Cache(line.IdProduct);
                
                sb.AppendFormat($"<tr {LineStyle}>");
                
                // Returns and payables store negative quantities, so they are negated to print as
                // positive.
                decimal qty = line.Qty;
                if (trans.Type == Pos.Shared.TransactionType.Return || trans.Type == TransactionType.AccountPayable)
                {
                    qty = -qty;
                }
                sb.AppendFormat("<td align=middle>{0}</td>", Util.DecimalToString(qty));
                
                if (colCode.Visible)
                {
                    string code = null;
                    // Code priority: supplier code for cost changes, then the line's code, then
                    // the product's code.
                    if (trans.Type == Pos.Shared.TransactionType.CostChange)
                    {
                        code = oProduct.CodeSupplier;
                    }

                    code = code ?? line.ProductCode ?? oProduct?.Code;
                    sb.AppendFormat("<td>{0}</td>", code);
                }

                if (colBarCode.Visible)
                {
                    sb.AppendFormat("<td>{0}</td>", oProduct?.BarCode);
                }

                if (colSupplierCode.Visible)
                {
                    sb.AppendFormat("<td>{0}</td>", oProduct?.CodeSupplier);
                }

                sb.Append("<td>");
                sb.Append(line.Desc);

                // Footnotes apply to sales only, with the same rule as in BindInternetOrder.
                if (trans.Type == Pos.Shared.TransactionType.Sales && !string.IsNullOrWhiteSpace(line.NotePrint))
                {
                    if (footNotes.ContainsKey(line.NotePrint))
                    {
                        sb.Append($"  <sup>{footNotes[line.NotePrint]}</sup>");
                    }
                    else if (trans.Lines
                                    .SkipWhile(l => l != line)
                                    .Skip(1)
                                    .Any(l => l.NotePrint == line.NotePrint))
                    {
                        footNotes[line.NotePrint] = footNotes.Count + 1;
                        sb.Append($"  <sup>{footNotes[line.NotePrint]}</sup>");
                    }
                    else
                    {
                        sb.Append("<br>");
                        sb.Append(line.NotePrint);
                    }
                }
                
                sb.Append("</td>");

                // Attribute and volume cells follow the header columns made visible in Page_Load,
                // so each row matches the header.
                if (colAttrib1 != null && colAttrib1.Visible)
                {
                    sb.Append("<td>" + oProduct?.GetAttributValuesStr(Pos.Shared.Settings.Current.SortingDefaultAttrib) + "</td>");
                }
               
                if (colAttrib2 != null && colAttrib2.Visible)
                {
                    sb.Append("<td>" + oProduct?.GetAttributValuesStr(Pos.Shared.Settings.Current.SortingDefaultAttrib2) + "</td>");
                }
                
                if (colAttrib3 != null && colAttrib3.Visible)
                {
                    sb.Append("<td>" + oProduct?.GetAttributValuesStr(Pos.Shared.Settings.Current.SortingDefaultAttrib3) + "</td>");
                }

                if (colVolume != null && colVolume.Visible)
                {
                    sb.Append("<td>" + oProduct?.TitleBulk + "</td>");
                }

                if (colCost.Visible)
                {
                    sb.AppendFormat("<td align=right>{0:c}</td>", line.GetCostUnit(oProduct));
                }

                // Supplier orders print the line cost total and add it to totalCost, which later
                // replaces the total label.
                if (trans.Type == TransactionType.SupplierOrder)
                {
                    if (colCost.Visible)
                    {
                        if (oProduct != null)
                        {
                            decimal cost = line.GetCostTotal(line.Product);
                            sb.AppendFormat("<td align=right>{0:c}", cost);
                            totalCost += cost;
                        }
                        else
                        {
                            sb.AppendFormat("<td>", "");
                        }
                    }
                }
                else
                {
                    // Gift invoices keep the price and total cells but leave them empty so the
                    // columns stay aligned.
                    if (giftInvoice)
                    {
                        sb.Append("<td align=right></td><td>");
                    }
                    else if (line.Discount != 0 && line.Qty != 0)
                    {
                        //L'escompte n'est que dans la produit line.. n'est plus dans transLine
                        var ratio = Util.SafeDivision(line.Discount, line.UnitPrice * line.Qty);
                        sb.AppendFormat("<td align=right style=\"color:red\">{0:c} -{1:P0}</td>", line.UnitPrice, ratio);
                        sb.AppendFormat("<td align=right><del>{1:c}</del> <span style=\"color:red;white-space:nowrap;\">{0:c}</span>", line.SubTotal, (line.UnitPrice * line.Qty));
                    }
                    else
                    {
                        sb.Append("<td align=right>");
                        sb.AppendFormat("{0:c}", line.UnitPrice);

                        decimal pvLine = line.SubTotal;

                        // Return subtotals are negated to print as positive.
                        if (trans.Type == Pos.Shared.TransactionType.Return)
                        {
                            pvLine = -pvLine;
                        }

                        if (colCost.Visible)
                        {
                            pvLine = -line.GetCostTotal(line.Product);
                        }

                        sb.AppendFormat("</td><td align=right>{0:c}", pvLine);
                    }
                }

                sb.Append("</td>");

                if (colTax.Visible)
                {
                    char taxCodeToUse = line.TaxCode == 0 ? line.Product?.TaxCodeNotNull ?? Transaction.DefautTax : line.TaxCode;
                    sb.Append(RenderTaxCodeColumn(taxCodeToUse));
                }

                sb.Append("</tr>");
            }

            lblLines.Text = sb.ToString();

            // For supplier orders the total is the summed line costs.
            if (trans.Type == TransactionType.SupplierOrder)
            {
                lblTotal.Text = totalCost.ToString("c");
            }

            if (trans.DeliveryOption == DeliveryOption.BoutiqueEnLigne)
            {
                var note = Bilingual.FromJson(Settings.Current.GetPrivate("InStorePickupInfo"));
                if (!note.IsEmpty)
                {
                    lblNote.Text += "<br>" + note.Text;
                }
            }

            // Payables append the ShippingTracking field as plain text; sales show it as a bold
            // tracking number.
            if (trans.Type == TransactionType.AccountPayable)
            {
                lblNote.Text += "<br>" + trans.ShippingTracking;
            }
            else if (trans.Type == TransactionType.Sales)
            {
                if (!string.IsNullOrWhiteSpace(trans.ShippingTracking))
                {
                    lblNote.Text += $"<br><b>{Translation.GetText("TrackingNumber")}: {trans.ShippingTracking}</b>";
                }
            }

            var reservation = InternetOrder.Select(idSecurityDeposit);

            if (reservation != null && !giftInvoice)
            {
                // The reservation is recalculated before its summary is drawn, so its totals match
                // its lines.
                reservation.Recalculate();
                lblNote.Text += RenderReservation(reservation);
            }

            if (trans.Payment?.ApprovedTransactions != null && !giftInvoice)
            {
                var sbReceipts = new StringBuilder();
                foreach (var resp in trans.Payment.ApprovedTransactions)
                {
                    // Receipts after the first are separated by a horizontal rule.
                    if (sbReceipts.Length > 0)
                    {
                        sbReceipts.Append("<hr>");
                    }
                    sbReceipts.Append(resp.RawDataPrint.TextToHtml());
                }

                PaymentReceipts = sbReceipts.ToString();
            }

            SetImageBarcode(trans.Barcode);

            if (!string.IsNullOrWhiteSpace(trans.Notes))
            {
                lblNote.Text += "<br>" + HttpUtility.HtmlEncode(trans.Notes.SurroundWithSymbols());
            }

            if (trans.Type == TransactionType.SupplierOrder || trans.Type == TransactionType.AccountPayable)
            {
                rowSubTotalItem.Visible = false;
            }

            // Setting _payement here makes RenderPaymentRows show payments only for sales that are
            // not gift invoices.
            if (trans.Type == Pos.Shared.TransactionType.Sales && !giftInvoice)
            {
                _payement = trans.Payment;
                // Total rebate counts discounts on positive-quantity lines only.
                decimal totRebateAmount = trans.Lines.Where(lc => lc.Qty > 0).Sum(lc => lc.Discount);
                if (totRebateAmount > 0)
                {
                    lblNote.Text += $"<br><br>{Translation.GetText("TotalRebate")}: {totRebateAmount:c}";
                }

                if (trans.Ext?.PromoCodes != null)
                {
                    lblNote.Text += $"<br><br>{Translation.GetText("PromotionCode")}: {String.Join(",", trans.Ext.PromoCodes)}";
                }
            }
        }

        /// <summary>
        /// Draws a dashed box listing the reservation's lines, shipping, taxes, fee and total, with
        /// the amount left to pay and a barcode of its id.
        /// </summary>
        private string RenderReservation(InternetOrder reservation)
        {
            var sb = new StringBuilder();
            sb.Append("<div style='border:1px dashed black; padding: 10px; display:inline-block; margin:10px; width:500px'>");
            sb.Append("<h3 style='text-align:center; margin:0'>Réservation " + reservation.IdStr + "</h3>");

            foreach (var l in reservation.Lines)
            {
                var lineTitle = l.GetTitle(Translation.Lang);
                // A quantity prefix is added only when it is not 1.
                if (l.Quantity != 1)
                {
                    lineTitle = $"<b>{l.Quantity} X</b> &nbsp; {lineTitle}";
                }

                // Original price is the subtotal plus the discount; it is struck through only when
                // it differs from the subtotal.
                sb.Append(ReservationLeftRight(lineTitle, l.SubTotal, l.SubTotal + l.Discount));
            }

            sb.Append(ReservationLeftRight(Translation.GetText("Shipping"), reservation.ShippingCost));
            sb.Append(ReservationLeftRight(Translation.GetText("Tax1"), reservation.Tax1));
            sb.Append(ReservationLeftRight(Translation.GetText("Tax2"), reservation.Tax2));

            if (reservation.HasPreparationFee)
            {
                sb.Append(ReservationLeftRight(Translation.GetText("PreparationFee"), reservation.PreparationFee));
            }

            sb.Append("<hr>");
            sb.Append("<span style='width:350px; display:inline-block'>Total</span>");
            sb.Append($"<span style='width:100px; display:inline-block; text-align:right; font-weight:bold'>{reservation.Total:C}</span>");

            // Remaining amount is shown only when positive, e.g. total 120 with deposit 50 shows
            // 70.
            decimal remainingTotal = (reservation.Total - reservation.SecurityDepositMade);
            if (remainingTotal > 0)
            {
                sb.Append("<span style='width:350px; display:inline-block'>Montant restant à payer</span>");
                sb.Append($"<span style='width:100px; display:inline-block; text-align:right; font-weight:bold'>{remainingTotal:C}</span>");
            }

            sb.Append("<div style='text-align:center'><img src='/api/barcode?data=" + reservation.IdStr + ".png&width=350&height=40'><br>Scanner pour compléter la réservation</div>");
            sb.Append("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns one row of label and amount, or null for a zero amount, which
        /// StringBuilder.Append adds as nothing.
        /// </summary>
        private string ReservationLeftRight(string textLeft, decimal finalPrice, decimal originalPrice = 0)
        {
            if (finalPrice == 0)
            {
                return null;
            }

            var sb = new StringBuilder();
            sb.Append("<span style='width:350px; display:inline-block'>" + textLeft + "</span>");
            // The struck-out and final widths, 75 + 70, add up to the 145 of a single amount, so
            // the amounts line up.
            if (originalPrice != 0 && originalPrice != finalPrice)
            {
                sb.Append("<span style='width:75px; display:inline-block; text-align:right;text-decoration: line-through;'>" + Util.AmountToStringSmart(originalPrice) + "</span>");
                sb.Append($"<span style='width:70px; display:inline-block; text-align:right;color:red'>{finalPrice:C}</span>");
            }
            else
            {
                sb.Append($"<span style='width:145px; display:inline-block; text-align:right'>{finalPrice:C}</span>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gives the grouping label for a line: empty for an unknown product. With brand grouping
        /// on, supplier orders and returns use the brand. Supplier orders without it get null, so
        /// all lines tie.
        /// </summary>
        private string GetLineCategoryTop(int idProduct, TransactionType transactionType)
        {
            Product p = DatabaseInterface.LoadProduct(idProduct);

            if (p == null)
            {
                return string.Empty;
            }

            if (transactionType == TransactionType.SupplierOrder || transactionType == TransactionType.Return)
            {
                if (Settings.Current.SupplierOrderPrintGroupByBrand)
                {
                    return p.CategoryBrandStr;
                }
                if (transactionType == TransactionType.SupplierOrder)
                {
                    return null;
                }
            }

            // Otherwise the label is the title of the grandparent of the product's default
            // category, or empty when there is none.
            Category cat = Db.Categories.Get(p.IdCategoryDefault);
            if (cat != null)
            {
                cat = cat.GrandParentCategory();
                if (cat != null)
                {
                    return cat.Title;
                }
            }

            return string.Empty;
        }
    }
}
