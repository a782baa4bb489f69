/*
 * Builds the home page from the JSON home-page setting. Page_Load deserializes that setting and
 * sets the title and meta description for the current language. For each enabled module it
 * registers the JavaScript variables that client widgets read, then fills the star, new-product
 * and info-box literals from their own markup templates. HomePageModules walks the same enabled
 * modules in order and writes each module's HTML. It depends on Page_Load having run first,
 * because it reads _HomePageSetting and the product templates that Page_Load stored in fields.
 * Promotions, Liquidations and FormatInfoBoxesToTemplate are shared HTML helpers, and OnPreRender
 * adds an analytics screen-view event.
 */
using Oblelor.Api.Web;
using Oblelor.Database;
using Oblelor.Security;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Pos.Server;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite.Admin;
using WebSite.Models;
using static WebSite.Models.HomePageSetting;

namespace WebSite.Fr
{
    public partial class _default : PublicPage
    {
        /// <summary>
        /// Raw markup of the star-product template, captured in Page_Load before the literal's text
        /// is replaced with rendered products. It stays null when the control is absent, and
        /// HomePageModules then falls back to the StarProductsTemplate setting.
        /// </summary>
        private string _strTemplateStar;
        /// <summary>
        /// Raw markup of the new-product template, captured the same way as _strTemplateStar. When
        /// it is null, HomePageModules emits the NewProductsTemplate setting instead of rendering
        /// products.
        /// </summary>
        private string _strTemplateNew;
        /// <summary>
        /// Deserialized home-page configuration. It stays null when the setting is blank, and
        /// HomePageModules then returns null.
        /// </summary>
        HomePageSetting _HomePageSetting;

        public string JsVersion
        {
            // Appends the script file's last write time of day to the URL, so the query string
            // changes whenever the file is rewritten. The "hh" format uses a 12-hour clock, so a
            // write at 14:05:09 yields "?v=020509".
            get => "?v=" + System.IO.File.GetLastWriteTime(Server.MapPath("/js/oblelor.js")).ToString("hhmmss");
        }

        /// <summary>
        /// Everything in the try block runs in order. Module data is registered first, then the
        /// template literals are captured and overwritten, and finally the info boxes are bound.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                ClientScript.SetBodyClass("page-home");
                // Optional variant templates for promotion, out-of-stock and pre-order products,
                // passed to ListingPage.RenderProduct. A missing control gives null.
                string templatePromotion = this.templatePromotion?.Text;
                string templateOutOfStock = this.templateOutOfStock?.Text;
                string templatePreOrder = this.templatePreOrder?.Text;
                // The new-badge template is always passed empty on this page.
                string templateNew = string.Empty;

                string strSettings = Pos.Shared.Settings.Current.HomePageSettings;
                // A blank setting skips all module handling, so _HomePageSetting stays null.
                if (!string.IsNullOrWhiteSpace(strSettings))
                {
                    _HomePageSetting = JsonConvert.DeserializeObject<HomePageSetting>(strSettings);
                    // Title and description are both indexed by the current Translation.Lang.
                    Title = _HomePageSetting.title[Pos.Shared.Translation.Lang];
                    MetaDescription = _HomePageSetting.description[Pos.Shared.Translation.Lang];

                    if (_HomePageSetting.Modules != null)
                    {
                        // Only modules whose Enable is true are processed, in their configured
                        // order.
                        foreach (var module in _HomePageSetting.Modules.Where(m => m.Enable == true))
                        {
                            // Enum.TryParse is case-sensitive here, so a module name that does not
                            // match a ModuleName member exactly is skipped without error.
                            if (Enum.TryParse(module.Name, out ModuleName moduleName))
                            {
                                switch (moduleName)
                                {
                                    // html and logo need no client data; HomePageModules writes
                                    // their markup.
                                    case ModuleName.html:
                                        break;
                                    case ModuleName.logo: break;
                                    case ModuleName.banner:
                                        // The banner variable is registered only when the
                                        // _homepageBanners setting exists. Its content comes from
                                        // ApiHomePageBanners, not from the setting's text.
                                        var s = Pos.Shared.Settings.Current.Get("_homepageBanners");
                                        if (s != null)
                                        {
                                            // use new api
                                            UtilWeb.RegisterJavascriptVariable(this, "_homepageBanners", new ApiHomePageBanners().Process(new Oblelor.Api.Nothing()));
                                        }
                                        break;
                                    case ModuleName.boxes:
                                        // boxesType 1 selects the first box set. Only boxes in the
                                        // current language are sent, under the module's title, as
                                        // _boxes.
                                        var boxes = InfoBox.LoadFromSettings(boxesType: 1);
                                        var boxesApi = new BoxesApi();
                                        boxesApi.Title = module.Title.ToString();
                                        boxesApi.Boxes = boxes.Where(b => b.Lang == Pos.Shared.Translation.Lang).ToList();
                                        UtilWeb.RegisterJavascriptVariable(this, "_boxes", boxesApi);
                                        break;
                                    case ModuleName.boxes2:
                                        // Same as the boxes case, but for box set 2 and the
                                        // _boxes2 variable.
                                        var boxes2 = InfoBox.LoadFromSettings(boxesType: 2);
                                        var boxes2Api = new BoxesApi();
                                        boxes2Api.Title = module.Title.ToString();
                                        boxes2Api.Boxes = boxes2.Where(b => b.Lang == Pos.Shared.Translation.Lang).ToList();
                                        UtilWeb.RegisterJavascriptVariable(this, "_boxes2", boxes2Api);
                                        break;
                                    case ModuleName.freeText:
                                        var freeTextApi = new FreeTextApi();
                                        freeTextApi.Title = module.Title.ToString();
                                        // The free-text module reuses the same HomePageMessage
                                        // HTML that HomePageModules writes.
                                        freeTextApi.Html = HomePageMessage;
                                        UtilWeb.RegisterJavascriptVariable(this, "_freeText", freeTextApi);
                                        break;
                                    case ModuleName.nouveaux:
                                        // New-product data is registered only while no server-side
                                        // new-product template has been captured.
                                        if (_strTemplateNew != null)
                                        {
                                            break;
                                        }

                                        // The current order is read once and shared by every
                                        // ProductApi built in the projection.
                                        var currentOrder = SessionVariable.CurrentOrder;
                                        // Sends at most NewProductCountMax products, in the
                                        // listing's sort order, marked as not being stars.
                                        UtilWeb.RegisterJavascriptVariable(this, "_newProducts", GetProductListingNew().GetProductSorted().Take(Pos.Shared.Settings.Current.NewProductCountMax).Select(p => new WebSite.Models.ProductApi(p, Translation.Lang, currentOrder, isStar: false)));
                                        break;
                                    case ModuleName.stars:
                                        // Star-product data is registered only while no
                                        // server-side star template has been captured. GetStar's
                                        // full result is sent.
                                        if (_strTemplateStar == null)
                                        {
                                            var currentOrder2 = SessionVariable.CurrentOrder;
                                            UtilWeb.RegisterJavascriptVariable(this, "_starProducts", new Oblelor.DatabaseProduct(Db.Products, Pos.Shared.Settings.Current).GetStar().Select(p => new WebSite.Models.ProductApi(p, Translation.Lang, currentOrder2, isStar: true)));
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                // template product
                if (productTemplateStars != null)
                {
                    // Turning off view state keeps the rendered product HTML out of the page's
                    // postback state.
                    productTemplateStars.EnableViewState = false;
                    StringBuilder result = new StringBuilder();
                    // The template must be read before the Text assignment below replaces it with
                    // rendered products.
                    _strTemplateStar = productTemplateStars.Text;
                    // Favorite products are ordered by most recent DateProductStar first and
                    // capped at NbStarProducts. For example, with a cap of 4 and 10 favorites, the
                    // 4 most recently starred are rendered.
                    foreach (Product p in Product.AllWebSite().Where(p => p.IsFavorite).OrderByDescending(p => p.DateProductStar).Take(Pos.Shared.Settings.Current.NbStarProducts))
                    {
                        result.Append(ListingPage.RenderProduct(p, _strTemplateStar, templatePromotion, templateOutOfStock, templatePreOrder, templateNew, null));
                    }

                    productTemplateStars.Text = result.ToString();
                }

                if (productTemplateNew != null)
                {
                    productTemplateNew.EnableViewState = false;
                    StringBuilder result = new StringBuilder();
                    // Captured before the literal is overwritten, so HomePageModules can render
                    // new products with this template later.
                    _strTemplateNew = productTemplateNew.Text;

                    // New Products
                    ProductListing productsListing = GetProductListingNew();
                    // This literal always renders at most 24 new products, independent of
                    // NewProductCountMax.
                    foreach (Product p in productsListing.GetProductSorted().Take(24))
                    {
                        result.Append(ListingPage.RenderProduct(p, _strTemplateNew, templatePromotion, templateOutOfStock, templatePreOrder, templateNew, null));
                    }

                    productTemplateNew.Text = result.ToString();
                }

                // Replaces the info-box literals' template text with rendered boxes.
                BindPubs();
            }
            catch (Exception ex)
            {
                // Any failure above is logged. The page still renders with whatever was set before
                // the exception.
                ExceptionLog.Log("Binding New and Promotions", ex);
                ExceptionLog.Log("Binding New and Promotions", ex);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs after Page_Load, just before rendering.
            AddGoogleEvents(Pos.Shared.Settings.Current);
        }

        private void AddGoogleEvents(Pos.Shared.Settings settings)
        {
            if (settings.IsGoogleConfigured)
            {
                // The store name is inserted between single quotes in the script, so
                // Util.EspaceSingleQuote is applied to it first. Because the registration uses a
                // fixed type and key, the script is added at most once per page.
                ClientScript.RegisterStartupScript(typeof(HomePage), "AddGoogleEvents", @"gtag('event', 'screen_view', {
  'app_name': '" + Util.EspaceSingleQuote(settings.Name) + @"',
  'screen_name': 'Home'
});", true);
            }
        }

        public ProductListing GetProductListingNew()
        {
            // Every call returns a fresh listing filtered to new products. Page_Load and
            // HomePageModules therefore each build their own instance.
            return new ProductListing(Db)
            {
                IsNew = true
            };
        }

        private void BindPubs()
        {
            // A control's current Text serves as the per-box template. A missing control leaves
            // that box set unrendered.
            string html = lblPubs?.Text;
            if (html != null)
            {
                lblPubs.Text = FormatInfoBoxesToTemplate(InfoBox.LoadFromSettings(boxesType: 1), html);
            }

            html = lblPubs2?.Text;
            if (html != null)
            {
                lblPubs2.Text = FormatInfoBoxesToTemplate(InfoBox.LoadFromSettings(boxesType: 2), html);
            }
        }

        private static string FormatInfoBoxesToTemplate(IEnumerable<InfoBox> boxes, string template)
        {
            // A blank template falls back to the built-in card markup below.
            if (string.IsNullOrWhiteSpace(template))
            {
                // Placeholders: {0} is the HTML-encoded Title1, {1} the box Id, {2} the box Lang,
                // {3} the raw Title1, {4} UrlNavigation, {5} UrlImage and {6} Title2. The default
                // card uses every placeholder except {2}.
                template = "<div class=\"col-6 col-sm-4 box-nb-{1}\"><a href=\"{4}\"><img src=\"{5}\" alt=\"{0}\"></a><a class=t1 href=\"{4}\">{3}</a><span class=t2>{6}</span></div>";
            }

            var w = new StringBuilder();
            foreach (var box in boxes)
            {
                // Boxes in other languages are skipped, so an empty set or no match yields an
                // empty string.
                if (box.Lang == Translation.Lang)
                {
                    // Title1 is passed twice: encoded for the alt attribute as {0}, and unencoded
                    // as {3} for link text.
                    w.AppendFormat(template, HttpUtility.HtmlEncode(box.Title1), box.Id, box.Lang, box.Title1, box.UrlNavigation, box.UrlImage, box.Title2);
                }
            }

            return w.ToString();
        }

        protected static string Promotions
        {
            get
            {
                // Keeps the promotions that apply to the current order, excluding liquidations and
                // promotions whose template is Disabled. Ordering by IsPermanent puts
                // non-permanent promotions (false) before permanent ones.
                var promotions = Promotion.FilterByContext(Promotion.FindAll(), SessionVariable.CurrentOrder)
                    .Where(p => !p.IsLiquidation && p.Template != Promotion.PromotionTemplate.Disabled)
                    .OrderBy(p => p.IsPermanent)
                    .ToArray();

                // Returns null instead of a heading with no items. The promotions module checks
                // for this and then omits its title too.
                return promotions.Length == 0 ? null : ("<h2><a href=\"/" + Translation.Lang + "/Promos\">" + Translation.GetText("GlobalPromotion") + "</a></h2>" + Promotion.Render(promotions));
            }
        }

        protected static string Liquidations
        {
            get
            {
                // Only liquidation promotions that apply to the current order, in their
                // FilterByContext order.
                var promotions = Promotion.FilterByContext(Promotion.FindAll(), SessionVariable.CurrentOrder)
                    .Where(p => p.IsLiquidation)
                    .ToArray();

                // Returns null when nothing applies, linking the heading to the language's
                // Liquidation page otherwise.
                return promotions.Length == 0 ? null : ("<h2><a href=\"/" + Translation.Lang + "/Liquidation\">" + Translation.GetText("PromotionLiquidation") + "</a></h2>" + Promotion.Render(promotions));
            }
        }

        /// <summary>
        /// Shared by the freeText module in both Page_Load and HomePageModules.
        /// </summary>
        protected static string HomePageMessage => MP.HomePageMessage;

        /// <summary>
        /// Returns the home page's module HTML. Its output begins by closing one div and ends by
        /// reopening a container div, so it must sit between an open and a close tag of the
        /// surrounding layout.
        /// </summary>
        public string HomePageModules
        {
            get
            {
                var b = new StringBuilder();

                // The literals filled in Page_Load are hidden so that only this module HTML shows.
                // This happens even when the method returns null below.
                if (productTemplateNew != null) productTemplateNew.Visible = false;
                if (productTemplateStars != null) productTemplateStars.Visible = false;
                if (lblPubs != null) lblPubs.Visible = false;
                if (lblPubs2 != null) lblPubs2.Visible = false;

                if (_HomePageSetting == null)
                {
                    return null;
                }

                b.Append("</div>");

                // use settings per page
                int moduleIndex = 0;
                // A null module list is treated as empty, leaving only the closing and reopening
                // tags.
                foreach (var module in _HomePageSetting.Modules ?? Enumerable.Empty<HomePageSetting.HomePagePageModule>())
                {
                    if (module.Enable == true)
                    {
                        // Only enabled modules advance the index, so the alternating class follows
                        // the visible order.
                        moduleIndex++;
                        // The index is odd for the 1st, 3rd and later modules. For example,
                        // modules 1, 2 and 3 get module-atl-1, module-atl-0 and module-atl-1.
                        b.Append($"<div id='module-{module.Name}' class='module-atl-{moduleIndex % 2}'>");

                        if (Enum.TryParse(module.Name, out ModuleName moduleName))
                        {
                            // Only the banner can span the full width, and only when
                            // BannerFullWidth is set. Every other module uses a fixed-width
                            // container.
                            if (moduleName == ModuleName.banner && Pos.Shared.Settings.Current.BannerFullWidth)
                            {
                                b.Append("<div class='container-fluid'>");
                            }
                            else
                            {
                                b.Append("<div class='container'>");
                            }

                            switch (moduleName)
                            {
                                // These three kinds insert module.Data as raw HTML inside a
                                // generic-html div.
                                case ModuleName.video:
                                case ModuleName.youtube:
                                case ModuleName.codehtml:
                                    b.Append(module.TitleHtml);
                                    b.Append($"<div class='generic-html'>{module.Data}</div>");
                                    break;
                                case ModuleName.links:
                                    b.Append(module.TitleHtml);
                                    b.AppendLine(Pos.Shared.Settings.Current.LinksTemplate);
                                    // Each link becomes a URL and title pair, serialized into the
                                    // _links script variable that the LinksTemplate markup reads.
                                    var links = Pos.Shared.Settings.Current.Links.Select(l => new ac<string, string>(l.Url.Text, l.Title.Text));
                                    b.Append($"<script>var _links = {JsonConvert.SerializeObject(links, Util.JsonSettingsNoDefault) };</script>");
                                    break;
                                case ModuleName.html:
                                    // The html module outputs only its title, as an h1.
                                    b.Append($"<h1>{module.Title}</h1>");
                                    break;
                                case ModuleName.logo:
                                    b.Append(module.TitleHtml);
                                    // Writes only an empty brand-slider element, which is filled
                                    // on the client.
                                    b.Append("<brand-slider id=\"brands-slider\"></brand-slider>");
                                    break;

                                case ModuleName.freeText:
                                    b.Append(module.TitleHtml);
                                    b.Append(HomePageMessage);
                                    break;

                                case ModuleName.CommentVendre:
                                case ModuleName.CommentAcheter:
                                    {
                                        b.Append(module.TitleHtml);
                                        // module.Data is parsed as a bilingual JSON value, and its
                                        // Text is written inside a text div.
                                        var bi = Bilingual.FromJson(module.Data);
                                        b.Append("<div class=text>" + bi.Text + "</div>");
                                    }
                                    break;
                                case ModuleName.banner:
                                    b.Append(module.TitleHtml);
                                    // A non-blank _homepageBanners setting is written as the
                                    // banner markup. Otherwise Banner.Render produces it.
                                    var homepageBannerTemplate = Pos.Shared.Settings.Current.Get("_homepageBanners");
                                    if (!string.IsNullOrWhiteSpace(homepageBannerTemplate))
                                    {
                                        b.Append(homepageBannerTemplate);
                                    }
                                    else
                                    {
                                        b.Append(Banner.Render());
                                    }
                                    break;

                                case ModuleName.nouveaux:
                                    // A non-blank title becomes a heading linking to the
                                    // new-product listing's URL.
                                    var newProductsTitle = module.Title.ToString();
                                    if (!string.IsNullOrWhiteSpace(newProductsTitle))
                                    {
                                        b.AppendFormat("<h2><a href=\"{1}\">{0}</a></h2>", newProductsTitle, GetProductListingNew().ToUrl());
                                    }

                                    // Without a captured template, the whole section comes from
                                    // the NewProductsTemplate setting.
                                    if (_strTemplateNew == null)
                                    {
                                        // use legacy template
                                        b.AppendLine(Pos.Shared.Settings.Current.NewProductsTemplate);
                                    }
                                    else
                                    {
                                        string templatePromotion = this.templatePromotion?.Text;
                                        string templateOutOfStock = this.templateOutOfStock?.Text;
                                        string templatePreOrder = this.templatePreOrder?.Text;

                                        ProductListing productsListing = GetProductListingNew();

                                        b.Append("<div class='row equal'>");
                                        // Unlike the literal path in Page_Load, this path is
                                        // capped by NewProductCountMax.
                                        foreach (Product p in productsListing.GetProductSorted().Take(Pos.Shared.Settings.Current.NewProductCountMax))
                                        {
                                            b.Append(ListingPage.RenderProduct(p, _strTemplateNew, templatePromotion, templateOutOfStock, templatePreOrder, string.Empty, null));
                                        }
                                        b.Append("</div>");
                                    }

                                    break;

                                case ModuleName.stars:
                                    b.Append(module.TitleHtml);
                                    // The description is taken from the French or English setting
                                    // by the current language and skipped when blank.
                                    string desc = Pos.Shared.Translation.IsFrench ? Pos.Shared.Settings.Current.StarProductsDescriptionFr : Pos.Shared.Settings.Current.StarProductsDescriptionEn;
                                    if (!string.IsNullOrWhiteSpace(desc))
                                    {
                                        b.AppendFormat("<p>{0}</p>", desc);
                                    }
                                    // Without a captured star template, the StarProductsTemplate
                                    // setting supplies the markup.
                                    if (_strTemplateStar == null)
                                    {
                                        // use legacy template
                                        b.AppendLine(Pos.Shared.Settings.Current.StarProductsTemplate);
                                    }
                                    else
                                    {
                                        string templatePromotion = this.templatePromotion?.Text;
                                        string templateOutOfStock = this.templateOutOfStock?.Text;
                                        string templatePreOrder = this.templatePreOrder?.Text;

                                        b.Append("<div class='row equal'>");
                                        // Renders every product GetStar returns. Unlike the
                                        // favorites loop in Page_Load, there is no NbStarProducts
                                        // cap here.
                                        foreach (Product p in new Oblelor.DatabaseProduct(Db.Products, Pos.Shared.Settings.Current).GetStar())
                                        {
                                            b.Append(ListingPage.RenderProduct(p, _strTemplateStar, templatePromotion, templateOutOfStock, templatePreOrder, string.Empty, null));
                                        }
                                        b.Append("</div>");
                                    }
                                    break;

                                case ModuleName.boxes:
                                    b.Append(module.TitleHtml);
                                    // boxesType 1 is rendered with its own container markup
                                    // included.
                                    b.Append(InfoBox.RenderSet(boxesType: 1, includeContainer: true));
                                    break;

                                case ModuleName.boxes2:
                                    b.Append(module.TitleHtml);
                                    b.Append(InfoBox.RenderSet(boxesType: 2, includeContainer: true));
                                    break;

                                case ModuleName.promotions:
                                    // The title is written only when the promotions HTML is not
                                    // blank, so an empty module emits just its wrapper divs.
                                    var innerPromos = Promotions;
                                    if (!string.IsNullOrWhiteSpace(innerPromos))
                                    {
                                        b.Append(module.TitleHtml);
                                        b.Append(innerPromos);
                                    }
                                    break;

                                case ModuleName.liquidations:
                                    // Same rule as promotions: nothing but the wrappers when no
                                    // liquidation applies.
                                    var innerLiquid = Liquidations;
                                    if (!string.IsNullOrWhiteSpace(innerLiquid))
                                    {
                                        b.Append(module.TitleHtml);
                                        b.Append(innerLiquid);
                                    }
                                    break;
                            }
                            // Closes the inner container div and the module div opened above.
                            b.Append("</div></div>");
                        }
                    }
                }
                // Reopens a container to balance the closing div emitted at the start.
                b.Append("<div class=container>");
                return b.ToString();
            }
        }
    }
}
