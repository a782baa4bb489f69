using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblelor;

namespace Pos.Shared
{
    /// <summary>The site's settings (table settings).</summary>
    public class Settings : SettingsBase, ISettings
    {
        private static Settings _current;

        public static Settings Current => _current ?? (_current = new Settings());

        /// <summary>Reads the settings again from the database (those changed there by another program).</summary>
        public void CacheRemove()
        {
            var stored = new Settings();
            Values.Clear();
            foreach (var pair in stored.Values)
            {
                Values[pair.Key] = pair.Value;
            }
            _modulePortfolioSettings = null;
        }

        /// <summary>The communication server is held stopped, as if the server were down (AdminGeneral).</summary>
        public bool SimulateServerDown
        {
            get => GetBool("SimulateServerDown");
            set => Update("SimulateServerDown", value);
        }

        private PortfolioSettings _modulePortfolioSettings;

        public int Version => GetInt("Version");

        /// <summary>Hours after which a cart left before payment is reminded to its customer.</summary>
        public int AbandonCartNbHours => GetInt("AbandonCartNbHours");

        /// <summary>The timesheets (admin/WebPunch.aspx) show the punches store by store.</summary>
        public bool PunchsGroupByStore => GetBool("PunchsGroupByStore");

        /// <summary>Reservations are made for a planned date (the reports show sales by that date).</summary>
        public bool ReservationDatePlanned => GetBool("ReservationDatePlanned");

        /// <summary>The company's name.</summary>
        public string Name => Get("Name");

        /// <summary>The shop is in French and English.</summary>
        public bool Bilingual => GetBool("Bilingual");

        public string LangDefault => Get("LangDefault") ?? "fr";

        /// <summary>The company's key with its invoicing service.</summary>
        public string Authentication => Get("Authentication");

        /// <summary>Where the admin pages' scripts reach the communication server.</summary>
        public string WebSocketUrl => Get("WebSocketUrl") ?? $"ws://127.0.0.1:{CommunicationServer.Current.Port}";

        public PortfolioSettings ModulePortfolioSettings =>
            _modulePortfolioSettings ?? (_modulePortfolioSettings = JsonConvert.DeserializeObject<PortfolioSettings>(Get("_ModulePortfolioSettings") ?? "{}"));

        /// <summary>The links of the admin links page and of the home page's links module: a JSON list of {Title, Url}, each {Fr, En}.</summary>
        public List<Link> Links => JsonConvert.DeserializeObject<List<Link>>(Get("Links") ?? "[]") ?? new List<Link>();

        /// <summary>The home page (HomePageSetting in JSON), written by admin/ConfigureHomePage.</summary>
        public string HomePageSettings => Get("_HomePageSettings");

        public string HomePageMessageFr => Get("_HomePageMessageFr");
        public string HomePageMessageEn => Get("_HomePageMessageEn");

        /// <summary>The home page's banner module spans the page's width.</summary>
        public bool BannerFullWidth => GetBool("_BannerFullWidth");

        /// <summary>How many new products the home page shows.</summary>
        public int NewProductCountMax => Util.StrToInt(Get("_NewProductCountMax"), 24);

        /// <summary>How many favourite (star) products the home page shows.</summary>
        public int NbStarProducts => Util.StrToInt(Get("_NbStarProducts"), 24);

        /// <summary>HTML of the home page's modules when the page has no product template of its own.</summary>
        public string NewProductsTemplate => Get("_NewProductsTemplate");
        public string StarProductsTemplate => Get("_StarProductsTemplate");
        public string LinksTemplate => Get("_LinksTemplate");

        public string StarProductsDescriptionFr => Get("_StarProductsDescriptionFr");
        public string StarProductsDescriptionEn => Get("_StarProductsDescriptionEn");

        public bool CanCreateAccount => GetBool("CanCreateAccount");

        /// <summary>The checkout asks how the customer heard of the shop, among Referrals.</summary>
        public bool EnableReferrals => GetBool("EnableReferrals");

        /// <summary>The answers offered, separated by "|".</summary>
        public string Referrals => Get("Referrals");

        /// <summary>Codes of the countries the shop ships to (setting ShippingCountries, separated by ","); Canada when none.</summary>
        public List<string> ShippingCountries => (Get("ShippingCountries") ?? "CA").Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();

        /// <summary>The customer picks the store of the order.</summary>
        public bool PickStoreEnable => GetBool("PickStoreEnable");

        /// <summary>The Google Analytics measurement id (setting GoogleAnalytics).</summary>
        public bool IsGoogleConfigured => !string.IsNullOrWhiteSpace(Get("GoogleAnalytics"));

        public string WebSite => Get("WebSite");

        /// <summary>The PDF micro-service (PdfGeneratorFromMicroService): it answers a PDF of the page at ?url=.</summary>
        public string PdfGeneratorUrl => GetPrivate("PdfGeneratorUrl");

        /// <summary>The image host that the image sync sends the images to (ImageUpload.UploadFile): it stores the body of a PUT at {url}{id}.</summary>
        public string ImageHostUrl => GetPrivate("ImageHostUrl");

        /// <summary>The site shows its temporary home page (homepage.aspx) instead of the shop.</summary>
        public bool TmpPage => GetBool("TmpPage");

        /// <summary>The shop lives on another site: the home page redirects there.</summary>
        public string UrlExternal => Get("UrlExternal");

        public bool DisableWebSite => GetBool("DisableWebSite");

        public string FacebookPixel => Get("FacebookPixel");

        public bool RefDisplayWelcome => GetBool("RefDisplayWelcome");

        /// <summary>Address the site's e-mails come from.</summary>
        public string Email => Get("Email");

        public SmtpSetting Smtp => JsonConvert.DeserializeObject<SmtpSetting>(GetPrivate("Smtp") ?? "{}");

        /// <summary>The variants of a product (same GroupByKey) show as one product with a choice.</summary>
        public bool GroupProducts => GetBool("GroupProducts");

        /// <summary>A product out of stock cannot be put in the cart.</summary>
        public bool PreventAddToCartIfOutOfStock => GetBool("PreventAddToCartIfOutOfStock");

        /// <summary>Only the month of the customers' birthday is kept (stored as a date of 1900).</summary>
        public bool DisableBirthdayDay => GetBool("DisableBirthdayDay");

        /// <summary>New customers receive the newsletter unless they say otherwise.</summary>
        public bool NewsletterSubscribeByDefault => GetBool("NewsletterSubscribeByDefault");

        /// <summary>A product is new for that many weeks after its creation (4 when not set).</summary>
        public int NewProductNbWeeks => Util.StrToInt(GetPrivate("NewProductNbWeeks"), 4);

        public int ProductNbSuggestions => Util.StrToInt(GetPrivate("ProductNbSuggestions"), 0);

        /// <summary>Size in pixels of a product's primary picture.</summary>
        public int DisplayProductPrimaryImageSize => Util.StrToInt(GetPrivate("DisplayProductPrimaryImageSize"), 300);

        /// <summary>The product page shows the inventory of all stores as one line.</summary>
        public bool DisplayProductOnlineInventoryIsAllStores => Util.ToBool(GetPrivate("DisplayProductOnlineInventoryIsAllStores"));

        /// <summary>The attribute whose value picks a suggestion's picture.</summary>
        public int SortingDefaultAttrib => GetInt("SortingDefaultAttrib");
        public int SortingDefaultAttrib2 => GetInt("SortingDefaultAttrib2");
        public int SortingDefaultAttrib3 => GetInt("SortingDefaultAttrib3");

        // What the printed orders and invoices (POSViewOrder) show.
        public bool DisplayProductCode => GetBool("DisplayProductCode");
        public bool DisplayProductBarcode => GetBool("DisplayProductBarcode");
        public bool DisplaySupplierCode => GetBool("DisplaySupplierCode");
        /// <summary>The supplier's code is shown on the invoices of the sales too.</summary>
        public bool DisplaySupplierCodeOnline => GetBool("DisplaySupplierCodeOnline");
        /// <summary>The lines are grouped under their top category.</summary>
        public bool InvoicePrintProductCategory => GetBool("InvoicePrintProductCategory");
        /// <summary>The lines of an invoice are sorted (by the sorting attributes, else by description).</summary>
        public bool InvoicePrintSort => GetBool("InvoicePrintSort");
        public bool SupplierOrderPrintCode => GetBool("SupplierOrderPrintCode");
        public bool SupplierOrderPrintBarCode => GetBool("SupplierOrderPrintBarCode");
        public bool SupplierOrderPrintCost => GetBool("SupplierOrderPrintCost");
        public bool SupplierOrderPrintVolume => GetBool("SupplierOrderPrintVolume");
        public bool SupplierOrderPrintGroupByBrand => GetBool("SupplierOrderPrintGroupByBrand");
        /// <summary>Products sold in bulk: the invoices show each line's tax codes.</summary>
        public bool ModuleBulk => GetBool("ModuleBulk");
        /// <summary>Each customer has their own carrier, named instead of a shipping cost.</summary>
        public bool CarrierSpecific => GetBool("CarrierSpecific");

        /// <summary>The address of the picture #id (table images).</summary>
        public string GetPictureUrlFullSize(int idImage) => "/i/" + idImage + ".jpg";

        public int MatrixMaxElementBeforeDropDown => GetInt("MatrixMaxElementBeforeDropDown");

        public bool WebMatrixFilterSelectAllByDefault => GetBool("WebMatrixFilterSelectAllByDefault");

        /// <summary>The customer sees the inventory of every store, not only of the order's store.</summary>
        public bool PickStoreCanViewAllStore => GetBool("PickStoreCanViewAllStore");

        /// <summary>The product page shows the quantity in stock rather than "in stock".</summary>
        public bool WebDisplayInventory => GetBool("WebDisplayInventory");

        public bool WebDisplayScreenNote => GetBool("WebDisplayScreenNote");

        public bool TransferCountDisplay => GetBool("TransferCountDisplay");

        public bool SupplierOrderCountDisplay => GetBool("SupplierOrderCountDisplay");

        /// <summary>Products on a page of a listing (24 when not set).</summary>
        public int NbProductsPerPage => Util.StrToInt(Get("_NbOfProductPerPage"), 24);

        /// <summary>How many new products the new products' listing shows; 0 for all.</summary>
        public int NewProductCountMaxListing => GetInt("_NewProductCountMaxListing");

        /// <summary>Visitors not signed in see the shop (true when not set).</summary>
        public bool CanViewSiteAnonymous => Get("CanViewSiteAnonymous") == null || GetBool("CanViewSiteAnonymous");

        /// <summary>StampExchangeNb loyalty points are worth StampExchangeValue dollars (100 for 1 when not set).</summary>
        public double StampExchangeValue => double.TryParse(Get("StampExchangeValue"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 1;
        public int StampExchangeNb => Util.StrToInt(Get("StampExchangeNb"), 100);

        public int IdStickerDefault => GetInt("IdStickerDefault");

        /// <summary>The first day of the reports' weeks (DayOfWeek: 0 Sunday).</summary>
        public int ReportStartOfWeek => GetInt("_ReportStartOfWeek");

        /// <summary>Reports of periods older than this number of days need the permission AccessToOldReports.</summary>
        public int SummaryNbDaysAvailable => Util.StrToInt(GetPrivate("SummaryNbDaysAvailable"), 365);

        /// <summary>The report of the day lists the old products that will be deleted.</summary>
        public bool EnableAutoDeleteProduct => Util.ToBool(GetPrivate("EnableAutoDeleteProduct"));

        /// <summary>The reasons an employee gives to an inventory adjustment, separated by commas.</summary>
        public string InventoryAjustementCategories => Get("InventoryAjustementCategories");

        /// <summary>The payment methods other than cash that the cashier's close counts (their numbers, separated by commas).</summary>
        public List<PaymentMethod> PaymentMethodsToCount => Util.ParseHash(Get("PaymentMethodsToCount"), ",").Select(i => (PaymentMethod)i).ToList();

        /// <summary>Customers earn loyalty points.</summary>
        public bool EnablePoints => GetBool("EnablePoints");

        /// <summary>The address Interac transfers are sent to; the payment page offers the transfer when it is set.</summary>
        public string PaymentInteractEmail => GetPrivate("PaymentInteractEmail");

        public bool AcceptPaymentAmex => Util.ToBool(GetPrivate("AcceptPaymentAmex"));

        /// <summary>The customer may pay later, on their account (net 30 days).</summary>
        public bool AcceptPaymentNet30Days => Util.ToBool(GetPrivate("AcceptPaymentNet30Days"));

        /// <summary>The private key of Braintree (PayPal); the marker $sandbox$ in it picks the sandbox. Empty when PayPal is not offered.</summary>
        public string PayPalApiPassword => GetPrivate("PayPalApiPassword") ?? "";

        public string GoogleAdsConversionId => Get("GoogleAdsConversionId");
        public string GoogleAdsConversionLabel => Get("GoogleAdsConversionLabel");

        /// <summary>The category of the recycled products, that an inventory recount may leave out or count alone; 0 for none.</summary>
        public int RecycleCategory => GetInt("EnableRecycleProductCategory");

        /// <summary>The store is counting its inventory (admin/InventoryRecount): the ids of such stores are in the setting InventoryModeStores, separated by commas.</summary>
        public bool IsInventoryMode(int idStore) => Util.ParseHash(Get("InventoryModeStores"), ",").Contains(idStore);

        public void SetInventoryMode(int idStore, bool inventoryMode)
        {
            var stores = Util.ParseHash(Get("InventoryModeStores"), ",");
            if (inventoryMode) stores.Add(idStore); else stores.Remove(idStore);
            Update("InventoryModeStores", string.Join(",", stores));
        }

        /// <summary>Products grouped on the POS and the shop by (admin/InternalSettings).</summary>
        public GroupProductBy GroupBy
        {
            get => (GroupProductBy)GetInt("GroupBy");
            set => Update("GroupBy", (int)value);
        }

        public bool GroupInactifProduct => GetBool("GroupInactifProduct");
        public bool PriceIncludeTaxes => GetBool("PriceIncludeTaxes");
        public bool EnableExpirationPerStore => GetBool("EnableExpirationPerStore");

        // The MySQL database that the imports read (admin/import/MySqlHelper), kept private.
        /// <summary>The access token of the shop's Square account (admin/import/ImportSquare.aspx); private setting _SquareApiKey.</summary>
        public string SquareApiKey { get => GetPrivate("SquareApiKey"); set => Update("_SquareApiKey", value); }
        /// <summary>The address of the Square API: private setting _SquareApiUrl, by default Square's own.</summary>
        public string SquareApiUrl => GetPrivate("SquareApiUrl") ?? "https://connect.squareup.com/";
        public string MySqlDatabase { get => GetPrivate("MySqlDatabase"); set => Update("_MySqlDatabase", value); }
        public string MySqlUsername { get => GetPrivate("MySqlUsername"); set => Update("_MySqlUsername", value); }
        public string MySqlPassword { get => GetPrivate("MySqlPassword"); set => Update("_MySqlPassword", value); }

        // The web shop's display options (admin/WebSettingsWeb).
        public bool ProductMatrixIncludeMultipleDimensionChange => Util.ToBool(GetPrivate("ProductMatrixIncludeMultipleDimensionChange"));
        public int AttributValueVisibleMax => Util.StrToInt(GetPrivate("AttributValueVisibleMax"), 0);
        public DisplayTitleFormat ProductTitleWeb => (DisplayTitleFormat)GetInt("ProductTitleWeb");
        public bool DisplayProductCodeOnline => GetBool("DisplayProductCodeOnline");

        /// <summary>Every setting, by key (the configuration editor admin/config/).</summary>
        public Dictionary<string, string> AllSettings => Values.ToDictionary(v => v.Key, v => v.Value);

        /// <summary>Where the shop's notices to its staff and its orders to suppliers go.</summary>
        public string EmailAdmin => Get("EmailAdmin");
        public string EmailSupplierOrder => Get("EmailSupplierOrder");

        /// <summary>The places customers may pick their order up besides the stores (a JSON list of names).</summary>
        public string[] DropLocations => JsonConvert.DeserializeObject<string[]>(Get("DropLocations") ?? "[]");

        /// <summary>The store of this site (IdStoreDefault).</summary>
        public int IdStore => IdStoreDefault;

        public int IdStoreDefault
        {
            get => GetInt("DefaultStore");
            set => Values["DefaultStore"] = value.ToString();
        }
    }
}
