/*
 * Renders the public product page. Page_Load finds the product from a legacy id query, a route id
 * or a route key, and redirects to the canonical URL or to search when needed. It then sets up
 * controls, meta tags, structured data, promotion text, image templates and suggestions. The
 * resolved product and its best single promotion are kept in fields set in Page_Load, and the
 * markup properties read them, so those properties are only meaningful once Page_Load has run.
 * BindSuggestions fills the suggestion template in stages, while CombinedProductChoice and
 * Availability return HTML or script for variant choice and per-store stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using Pos.Shared;
using LinqToSqlCore;
using Oblelor;
using WebSite.CartOrder;
using Oblelor.Database;
using Newtonsoft.Json;
using Offer = WebSite.Models.LdJson.Offer;


namespace WebSite
{
    public partial class ProductPage : PublicPage
    {

        /// <summary>
        /// Light copy of one group member, serialized into the client-side products array built by
        /// CombinedProductChoice.
        /// </summary>
        class MiniProduct
        {
            public int Id;
            public string Title;
            public string Url;
            /// <summary>
            /// Filled from the product's stock clamped at zero, so a negative inventory is sent as
            /// 0.
            /// </summary>
            public decimal InStock;
            /// <summary>
            /// Maps each displayed attribute id to the product's first value for that attribute;
            /// attributes with no value are left out.
            /// </summary>
            public Dictionary<int, ushort> Attrib;
        }
        /// <summary>
        /// One matrix attribute and the values that at least one group member uses, serialized as
        /// the client-side attribs array.
        /// </summary>
        class MiniAttrib
        {
            public int Id;
            public string Title;
            public List<MiniAttribValue> Values;
        }
        class MiniAttribValue
        {
            public int Id;
            public string Text;
        }

        /// <summary>
        /// Set during Page_Load and read by every property below; it holds an empty Product when
        /// the requested one was not found.
        /// </summary>
        private Product _product;
        /// <summary>
        /// Best single-product promotion from the current order. It drives the price HTML and the
        /// promotion templates even when a group promotion is the one described.
        /// </summary>
        private Promotion _promo;
        private readonly IDatabase _db = GlobalDb.DefaultNotNull;


        /// <summary>
        /// Adding noredirect to the query string turns off both permanent redirects to the
        /// canonical URL, so the page can be viewed at a non-canonical address.
        /// </summary>
        bool RedirectToCanonicalUrl { get { return Request.QueryString["noredirect"] == null; } }

        /// <summary>
        /// Order matters: the product must be resolved before any control is configured, and every
        /// later step and property dereferences _product.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            var id = Request.QueryString["id"];
            ScriptManagerExtentions.SetBodyClass(ClientScript, "product-page");
            // A numeric id of 0 is treated as absent, so resolution falls through to the route
            // values.
            if (int.TryParse(id, out var numId) && numId!=0)
            {
                _product = Product.Cache(numId);
                // A product found through the legacy id query gets a permanent redirect to its own
                // URL, and processing stops.
                if (_product != null && RedirectToCanonicalUrl)
                {
                    HttpContext.Current.Response.RedirectPermanent(_product.GetUrl());
                    return;
                }

            }

            // Route values are checked next; a nonzero Id takes priority over ProductKey.
            var idProduct = Util.ToInt(RouteData.Values["Id"], 0);
            var productKey = (string)RouteData.Values["ProductKey"];

            if (idProduct != 0)
            {
                // on veut l'id fourni
                _product = Product.Cache(idProduct);
            }
            else if (!string.IsNullOrWhiteSpace(productKey))
            {
                // on veut la clef fourni
                var searchResultSingle = new SearchResult(null, 0);
                // The key resolves to a group of products; each is fed into an empty SearchResult,
                // and the product it exposes as Pro becomes the page product.
                var group = DatabaseInterface.GetGroupOfFromUri(productKey);
                if (group != null)
                {
                    foreach(var product in group)
                        searchResultSingle.AddProduct(product);
                    _product = searchResultSingle.Pro;
                }

            }                      

            // Unknown product: queue an alert, set status 404, then redirect to the search page
            // for the current language with the Desc route value as the query.
            if (_product == null)
            {
                var desc = RouteData.Values["Desc"] as string;
                UserMessage.AddMessage(MsgCategory.Alert, "Produit non existant: " + desc);
                Response.StatusCode = 404;

                var currentLang = Pos.Shared.Translation.Lang;
                Response.Redirect($"/{currentLang}/Search.aspx?q="+ HttpUtility.UrlEncode(string.Join(" ", desc)));
                
                // An empty product is assigned before returning, so _product is not null if later
                // code touches it.
                _product = new Product();
                return;
            }

            // Exposes the product model, built for the current language and order, to client
            // script as the _productData variable.
            var productModelObject = new Models.ProductApi(_product, Translation.Lang, SessionVariable.CurrentOrder);
            UtilWeb.RegisterJavascriptVariable(this, "_productData", productModelObject);


            // Reads the listing object stored in Context.Items earlier in the request and records
            // this page's path and the product's default category on it.
            var productListing = Context.Items["ProductListing"] as ProductListing;
            productListing.AbsolutePath = Request.Url.AbsolutePath;
            productListing.IdCategory = _product.IdCategoryDefault;

            if (divAmount != null)
                divAmount.Visible = _product.IsGiftCard;

            var newUrl = _product.GetUrl(Translation.Lang);
            // Permanent redirect when the requested raw route differs from the product's URL in
            // the current language, ignoring case.
            if (!string.Equals(newUrl, (string)RouteData.Values["Raw"], StringComparison.CurrentCultureIgnoreCase) && RedirectToCanonicalUrl)
            {
                Response.RedirectPermanent(newUrl);
            }

            // Products that can't be added to the cart lose the add button. The
            // withdrawn-from-sale alert appears only for sell-type products that also can't be
            // reordered.
            if (!_product.CanBeAddedToCart())
            {
                if (!_product.CanBeReorder && _product.Type == ProductType.Sell)
                {
                    UserMessage.AddMessage(MsgCategory.Alert, "Ce produit ne peut pas être commandé", "Produit retiré de la vente");
                }
                cmdAddToCart.Visible = false;
            }
            else if (!_product.IsPreOrder && _product.Status != ProductStatus.SpecialOrederOnly && !_product.IsInStock() )
            {
                if (lblOutOfStock != null)
                    lblOutOfStock.Text = InternetOrder.OutOfStockText;
                else
                    UserMessage.AddMessage(MsgCategory.Warning, InternetOrder.OutOfStockText);
            }

            // JSON-LD product data is emitted only for products that can be added to the cart.
            if (_product.CanBeAddedToCart())
            {     
                AddJsonLdStructuredData();
            }

            // The group promotion is shown only when its percentage is strictly higher. For
            // example, single 10% and group 15% shows the group description, but _promo stays the
            // single one for price and templates.
            var bestPromotion = SessionVariable.CurrentOrder.GetBestPromotion(_product);
            _promo = bestPromotion.SinglePromo;
            var promoToShow = _promo;
            if (bestPromotion.GroupPromo != null && bestPromotion.GroupPercentage > bestPromotion.SinglePercentage)
            {
                promoToShow = bestPromotion.GroupPromo;
            }

            // No detail is shown for a promotion whose description equals that of the promotion
            // cached under id -1.
            if (promoToShow != null && lblPromotionDetail != null && promoToShow.Description != Promotion.Cache(-1).Description)
            {
                lblPromotionDetail.InnerText = promoToShow.Description;
                lblPromotionDetail.Visible = true;
            }


            // The SEO title wins; a blank one falls back to the web title.
            Page.Title = _product.SeoTitle.ToString();
            if (string.IsNullOrWhiteSpace(Page.Title))
            {
                Page.Title = _product.TitleWeb;
            }

            // The canonical link always uses the full absolute product URL, whatever URL was
            // requested.
            var link = new HtmlLink { Href = Oblelor.SettingsExt.GetFullUrl(Settings.Current, _product.GetUrl()) };
            link.Attributes.Add("rel", "canonical");
            Header.Controls.Add(link);

            if (cmdAddToCart != null)
            {
                // Combined products get no inline handler and the button is hidden.
                if (_product.IsCombine)
                {
                    cmdAddToCart.Visible = false;
                }
                else
                {
                    // The third addToCart argument is "true" only when the product is neither in
                    // stock nor special-order-only. For example, an out-of-stock regular item
                    // renders addToCart(42, this, true).
                    cmdAddToCart.Attributes.Add("onclick", string.Format("addToCart({0}, this, {1})", _product.Id, _product.IsInStock() || _product.Status == ProductStatus.SpecialOrederOnly ? "false" : "true"));
                }
            }

            // Pin button markup embeds PinterestUrl, and a static client id keeps the container id
            // as written in the markup.
            if (sharePInterest != null)
            {
                ClientScript.RegisterClientScriptInclude("PInterest", "//assets.pinterest.com/js/pinit.js");
                var url = PinterestUrl;
                sharePInterest.InnerHtml = @"<a data-pin-config=""none"" href=""" + url + @""" data-pin-do=""buttonPin"" ><img src=""//assets.pinterest.com/images/pidgets/pin_it_button.png"" /></a>";
                sharePInterest.ClientIDMode = ClientIDMode.Static;
            }

            if (shareFaceBook != null)
            {
                // The Facebook SDK locale follows the page language, French or else English.
                if (Translation.IsFrench)
                {
                    ClientScript.RegisterClientScriptInclude("facebook", "//connect.facebook.net/fr_FR/all.js#xfbml=1");
                }
                else
                {
                    ClientScript.RegisterClientScriptInclude("facebook", "//connect.facebook.net/en_US/all.js#xfbml=1");
                }
                shareFaceBook.InnerHtml = @"<div id=""fb-root""></div><div style=""z-index: 100"" class=""fb-like"" data-send=""false"" data-layout=""button_count"" data-width=""450"" data-show-faces=""true""></div>";
                shareFaceBook.ClientIDMode = ClientIDMode.Static;
            }            

            if (divAmount != null)
                divAmount.Visible = _product.IsGiftCard;

            // Brand already returns link HTML, so encoding is turned off; a null or blank brand
            // hides the manufacturer container.
            SetTextHideIfEmpty(lblManufacturer, divManufacturer, Brand, false);

            // Stores the product URL in the other language in Page.Items for other controls of
            // this request.
            Page.Items["otherLang"] = _product.GetUrl(Translation.LangInverted);

            if (!string.IsNullOrWhiteSpace(_product.Keywords))
            {
                Page.MetaKeywords = _product.Keywords;
            }

            // Without an SEO description, the product description is stripped of HTML and cut to
            // at most 160 characters for the meta tag.
            var seoDesc = _product.SeoDescription.ToString();
            if (string.IsNullOrWhiteSpace(seoDesc))
            {
                seoDesc = UtilWeb.StripHTML(_product.Description, true);
                seoDesc = Util.StringTrimMaxLength(seoDesc, 160);
            }

            var meta = new HtmlMeta { Name = "description", Content = seoDesc };
            Header.Controls.Add(meta);

            // Publishes the configured primary image size to client script as a global variable.
            ScriptManager.RegisterStartupScript(Page, GetType(),
                "_DisplayPrimaryImageSize",
                "_DisplayPrimaryImageSize = " + Settings.Current.DisplayProductPrimaryImageSize + ";",
                true);

            // The literal's text is a format template: {0} receives the picture id and {1} the
            // HTML-encoded title, once per picture of the product and its categories.
            if (templateSmallImages != null)
            {
                templateSmallImages.EnableViewState = false;
                var templateSmallText = templateSmallImages.Text;
                var sbImgSmall = new StringBuilder();
                int nbPictures = 0;
                foreach (var idPicture in _product.PicturesIncludingCategories)
                {
                    sbImgSmall.AppendFormat(templateSmallText, idPicture, HttpUtility.HtmlEncode(_product.Title));
                    nbPictures++;
                }

                // ajout des petites photos trouvées, seulement si la photo principale n'est pas UNIQUE
                if (nbPictures > 1)
                    templateSmallImages.Text = sbImgSmall.ToString();

            }

            // Both image templates take {0} as the picture URL and {1} as the encoded title; an
            // empty template is left untouched.
            if (templateImages != null && !string.IsNullOrWhiteSpace(templateImages.Text))
            {
                var templateText = templateImages.Text;
                var sb = new StringBuilder();

                foreach (var idPicture in _product.PicturesIncludingCategories)
                {
                    sb.AppendFormat(templateText, Product.GetUrlPicture(idPicture, _product.TitleWeb, 0), HttpUtility.HtmlEncode(_product.Title));
                }

                templateImages.Text = sb.ToString();
            }

            if (templateImages2 != null && !string.IsNullOrWhiteSpace(templateImages2.Text))
            {
                var templateText = templateImages2.Text;
                var sb = new StringBuilder();

                foreach (var idPicture in _product.PicturesIncludingCategories)
                {
                    sb.AppendFormat(templateText, Product.GetUrlPicture(idPicture, _product.TitleWeb, 0), HttpUtility.HtmlEncode(_product.Title));
                }

                templateImages2.Text = sb.ToString();
            }

            // The og:image meta tag is added only when GetPictureUrl(500) returns a non-blank URL,
            // made absolute.
            var url500 = _product.GetPictureUrl(500);
            if (!string.IsNullOrWhiteSpace(url500))
            {
                var metaOg = new HtmlMeta { Content = Oblelor.SettingsExt.GetFullUrl(Settings.Current, url500) };
                metaOg.Attributes.Add("property", "og:image");
                Header.Controls.Add(metaOg);
            }

            // Events that can't be added to the cart overwrite the out-of-stock label with the
            // no-place-available text.
            if (_product.Type == ProductType.Event)
            {
                if (!_product.CanBeAddedToCart() && lblOutOfStock != null)
                {
                    lblOutOfStock.Text = Translation.GetText("CartEventNoPlaceAvailable");
                }
            }


            // Pre-order dates fill both templates. When the second template is missing or blank, a
            // warning message with the long date is added instead, whatever happened to the first
            // template.
            if (_product.IsPreOrder)
            {
                if (templatePreOrder != null)
                {
                    templatePreOrder.Visible = true;
                    templatePreOrder.Text = string.Format(templatePreOrder.Text, UtilWeb.DateToString(_product.AvailableAt));
                }
                if (templatePreOrder2 != null && !string.IsNullOrWhiteSpace(templatePreOrder2.Text))
                {
                    templatePreOrder2.Visible = true;
                    templatePreOrder2.Text = string.Format(templatePreOrder2.Text, UtilWeb.DateToString(_product.AvailableAt));
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Warning, string.Format(Translation.GetText("CartReadyOn"), _product.AvailableAt.ToLongDateString()));
                }
            }

            if (templateNew != null && _product.IsNewProduct())
            {
                templateNew.Visible = true;
            }

            // Promotion templates receive {0} short description, {1} description and {2} valid-to
            // date. The discount and liquidation variants appear only when the promotion has that
            // flag, and the liquidation text gets no date.
            if (_promo != null)
            {
                if (templatePromotion != null && _promo != null)
                {
                    templatePromotion.Visible = true;
                    templatePromotion.Text = string.Format(templatePromotion.Text, _promo.DescriptionShort, _promo.Description, UtilWeb.DateToString(_promo.InfoValidTo));
                }

                if (templatePromotionSolde != null && _promo.IsDiscount)
                {
                    templatePromotionSolde.Visible = true;
                    templatePromotionSolde.Text = string.Format(templatePromotionSolde.Text, _promo.DescriptionShort, _promo.Description, UtilWeb.DateToString(_promo.InfoValidTo));
                }

                if (templatePromotionLiquidation != null && _promo.IsLiquidation)
                {
                    templatePromotionLiquidation.Visible = true;
                    templatePromotionLiquidation.Text = string.Format(templatePromotionLiquidation.Text, _promo.DescriptionShort, _promo.Description);
                }
            }

            // Suggestions come last because they depend only on the resolved product and fill
            // their own template.
            BindSuggestions();
        }

        /// <summary>
        /// Delegates rendering of the product's assigned attributes to ProductPage2 with this
        /// page's database.
        /// </summary>
        public string RenderAttributAssigned => ProductPage2.RenderAttributAssignedAtProduct(_product, _db);

        /// <summary>
        /// Builds a complete script tag around the serialized JSON-LD product, so the block is
        /// registered with addScriptTags false; the fixed key keeps it to one registration per
        /// page.
        /// </summary>
        void AddJsonLdStructuredData()
        {
            var str = new StringBuilder();
            str.Append(@"<script type=""application/ld+json"">");
            var product = new Models.LdJson.Product(_product);
            str.Append(JsonConvert.SerializeObject(product, Util.JsonSettings));
            str.Append(@"</script>");

            ScriptManager.RegisterClientScriptBlock(Page, _product.GetType(), "StructuredDataProduct", str.ToString(), false);
        }

        /// <summary>
        /// Returns what MP.AddCategoriesToMenu appends to a fresh builder, given 0, the root
        /// category and the product's default category.
        /// </summary>
        protected string RenderCategoryMenu
        {
            get
            {
                var sb = new StringBuilder();

                var active = Db.Categories.Get(_product.IdCategoryDefault);
                MP.AddCategoriesToMenu(sb, 0, Db.Categories.GetRoot(), active);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Fills the suggestion template with up to ProductNbSuggestions products in three stages:
        /// product families, then sibling categories, then ancestor categories. Each stage stops
        /// once the limit is reached. The template is left as is when it is absent.
        /// </summary>
        private void BindSuggestions()
        {
            if (templateSuggestion == null)
            {
                return;
            }

            var finalList = new List<Product>(); // la lsite qui va finalement servir pour afficher 
            var groupsAdded = new HashSet<string>(); // pour eviter de mettre le même article dans un groupe

            // Each product family proposes a suggestion rule for the current product; families
            // that return null are dropped.
            var matchingPackStyle = // filter empty
                ProductFamily.FindAll()
                    .Select(f => f.GetSuggestionsFor(_product))
                    .Where(p => p != null)
                    .ToArray();

            // Shuffling the rules and the candidate list varies which suggestions appear from one
            // request to the next.
            matchingPackStyle.Shuffle();
            

            // on rajoute l'article courrant
            {
                // The current product's group key is reserved first, so neither it nor its
                // variants can be suggested.
                var gp = _product.GroupByKeyOrId;
                groupsAdded.Add(gp);
            }

            // on shuffle toutes les produits
            var tousLesProduits = Product.AllWebSite()
                .Where(p => p.CanBeAddedToCart() && p.IsInStock() && p.Id != _product.Id)
                .ToArray(); // pour eviter les reshuffling
            tousLesProduits.Shuffle();

            // Each family rule contributes at most one product: the first shuffled candidate it
            // matches whose group is not yet used.
            foreach (var p in matchingPackStyle)
            {
                if (finalList.Count >= Settings.Current.ProductNbSuggestions)
                    break;
                foreach (var p2 in tousLesProduits)
                {
                    var gp = p2.GroupByKeyOrId;
                    if (groupsAdded.Contains(gp) || !p.IsMatch(p2))
                        continue;

                    // ok on rajoute
                    finalList.Add(p2);
                    groupsAdded.Add(gp);
                    break;
                }
            }




            // si on a pas assez encore on rajoute des produits de sa sous-categorie, sinon sa parent
            if (finalList.Count < Settings.Current.ProductNbSuggestions)
            {
                // Skipped when the default category id is nonzero but not found. Id 0 uses the
                // root in place of a parent.
                var catCurrent = Db.Categories.Get(_product.IdCategoryDefault); // defaut
                if (catCurrent != null || _product.IdCategoryDefault == 0)
                {
                    // si pas de categorie alors on va avec la root

                    var parentCat = _product.IdCategoryDefault == 0
                        ? Db.Categories.GetRoot()
                        : Db.Categories.Get(catCurrent.IdParent);
                    if (parentCat != null)
                    {
                        // remove it if there's enough idChildren
                        var idCategories = parentCat.IdChildren.ToList();
                        // The product's own category is dropped only when the parent has more than
                        // two children; for example [4,5] keeps both, while [4,5,6] with own
                        // category 5 leaves [4,6].
                        if (idCategories.Count > 2)
                        {
                            idCategories.Remove(_product.IdCategoryDefault);
                        }

                        // At most one new product per sibling category, taken in child order. The
                        // goto exits every loop at once when the limit is hit.
                        foreach (var idCat in idCategories)
                        {
                            foreach (var p2 in tousLesProduits)
                            {
                                if (finalList.Count >= Settings.Current.ProductNbSuggestions)
                                    goto fin;
                                var gp = p2.GroupByKeyOrId;
                                if (groupsAdded.Contains(gp) || !p2.IdCategoriesComplete.Contains(idCat))
                                    continue;

                                // ok on rajoute
                                finalList.Add(p2);
                                groupsAdded.Add(gp);
                                break;
                            }
                        }

                        if (finalList.Count < Settings.Current.ProductNbSuggestions)
                        {
                            // Climbs the ancestors, adding at most one product per level, and
                            // stops after handling category 1, which is treated as the top. A null
                            // parent makes parentCat.Id throw, and that exception is not caught
                            // here.
                            while (true)
                            {
                                foreach (var p2 in tousLesProduits)
                                {
                                    if (finalList.Count >= Settings.Current.ProductNbSuggestions)
                                        goto fin;
                                    var gp = p2.GroupByKeyOrId;
                                    if (groupsAdded.Contains(gp) || !p2.IdCategoriesComplete.Contains(parentCat.Id))
                                        continue;

                                    // ok on rajoute
                                    finalList.Add(p2);
                                    groupsAdded.Add(gp);
                                    break;
                                }

                                // The ancestor walk ends after the category whose id equals
                                // DatabaseCategory.IdRoot has been handled.
                                if (parentCat.Id == DatabaseCategory.IdRoot)
                                    break;
                                parentCat = Db.Categories.Get(parentCat.IdParent);
                            }
                        }
                    }
                }
            }

            // Label targeted by the goto statements above once the suggestion limit is reached.
            fin: ;

            // on a exite la boucle

            var str = templateSuggestion.Text;
            // The current product's first value for the default sorting attribute, or 0 when it
            // has none or that attribute is not found.
            var sortAttrib = _db.Attributs.Cache(Settings.Current.SortingDefaultAttrib);
            ushort primaryAttributValueToMatch = 0;
            if (sortAttrib != null)
                primaryAttributValueToMatch = _product.GetAttribValues(sortAttrib.Id)?.FirstOrDefault() ?? 0;

            var sb = new StringBuilder();
            // Each suggestion is rendered from its template product; a brand category that is
            // inactive is left out so its title and URL format as empty.
            foreach (var p in finalList.Select(p => p.GetTemplate()))
            {
                var thumbnail = p.PictureUrlThumbnail;
                var category = p.CategoryBrand;
                if (category != null && !category.Active)
                    category = null;

                // on change la picture si yan une couleur special à matcher
                if (primaryAttributValueToMatch != 0 && p.IsCombine)
                {
                    var productSameGroup = p.GetProductsSameGroup()?.FirstOrDefault(pgroup => pgroup.GetAttribValues(Settings.Current.SortingDefaultAttrib)?.Contains(primaryAttributValueToMatch) ?? false); // on match par couleur, car sinon bug java affichage
                    if (productSameGroup != null)
                        thumbnail = productSameGroup.PictureUrlThumbnail;
                }

                // Template placeholders: {0} title without extra, {1} thumbnail, {2} brand title,
                // {3} brand URL, {4} price, {5} product URL, {6} encoded web title.
                sb.AppendFormat(str, p.GetTitleNoExtra(), thumbnail,
                    category?.Title,
                    category?.GetUrl(),
                    p.Price,
                    p.GetUrl(),
                    HttpUtility.HtmlEncode(p.TitleWeb));
            }


            templateSuggestion.Text = sb.ToString();
            // Also publishes the matrix dropdown threshold setting to client script.
            UtilWeb.RegisterJavascriptVariable(this, "_matrixMaxElementBeforeDropDown", Settings.Current.MatrixMaxElementBeforeDropDown);
        }

    



        //---------------------------- fct -------------- prop ---------- //

        protected string Breadcrumb
        {
            get
            {
                // Null when the default category doesn't exist, so the markup gets no breadcrumb.
                var category = Db.Categories.Get(_product.IdCategoryDefault);
                if (category == null)
                {
                    return null;
                }
                else
                {
                    return category.GetBreadcrumb(null);
                }
            }
        }

        protected string PictureUrl
        {
            get
            {
                // Same GetPictureUrl call as PictureUrlBig and the og:image tag, with argument 0
                // here, 1000 for PictureUrlBig and 500 for the tag.
                return _product.GetPictureUrl(0);
            }
        }

        protected string PictureUrlBig
        {
            get
            {
                return _product.GetPictureUrl(1000);
            }
        }

        protected string Brand
        {
            get
            {
                // Only a brand marked visible online yields a link; otherwise null, which hides
                // the manufacturer block in Page_Load.
                var brand = _product.CategoryBrand;
                if (brand != null && brand.IsVisibleOnline)
                {
                    return brand.GetLink(false);
                }
                return null;
            }
        }

        public bool IsStock
        {
            get {
                return _product.IsInStock();
            }
        }

        protected string Images
        {
            get
            {
                return _product.RenderImages();
            }
        }

        protected string ProductTitle
        {
            get
            {
                // Encoded for HTML; the UrlEncoded variants below are meant for query strings.
                return HttpUtility.HtmlEncode(_product.TitleWeb);
            }
        }

        protected string ProductTitleNoExtra
        {
            get
            {
                return HttpUtility.HtmlEncode(_product.GetTitleNoExtra());
            }
        }

        protected string ProductCode
        {
            get
            {
                return HttpUtility.HtmlEncode(_product.Code);
            }
        }

        protected string ProductTitleUrlEncoded
        {
            get
            {
                return HttpUtility.UrlEncode(_product.TitleWeb);
            }
        }

        protected string UrlEncoded
        {
            get
            {
                return HttpUtility.UrlEncode(Request.RawUrl);
            }
        }

        protected string ImageUrlEncoded
        {
            get
            {
                return HttpUtility.UrlEncode(_product.PictureUrl);
            }
        }

        public int IdProduct
        {
            get {
                return _product.Id;
            }
        }

        protected string Price
        {
            get
            {
                // Price HTML uses the single promotion (_promo), not the group promotion that may
                // be described on the page, with the PDPrice class.
                return _product.GetPriceHtml(_promo, "PDPrice");
            }
        }
        
        protected string Descriptions
        {
            get
            {
                // Product description goes in as HTML. Then, for each existing category in
                // IdCategoriesComplete order, the included text and the optional category
                // description are converted from text to HTML and appended.
                var sb = new StringBuilder();

                var desc = _product.Description;
                if (!string.IsNullOrWhiteSpace(desc))
                    sb.AppendFormat("<div class=product-description itemprop=description>{0}</div>", desc);

                foreach (var cat in _product.IdCategoriesComplete.Select(idCat => Db.Categories.Get(idCat)).Where(c=>c!=null))
                {
                    if (!string.IsNullOrWhiteSpace(cat.DescriptionIncluded))
                    {
                        sb.AppendFormat(@"<div class=category-description>{0}</div>", UtilWeb.TextToHtml(cat.DescriptionIncluded));
                    }

                    if (cat.IncludeDescriptionInProduct && !string.IsNullOrEmpty(cat.Description))
                    {
                        sb.AppendFormat(@"<div class=product-description-from-category>{0}</div>", UtilWeb.TextToHtml(cat.Description));
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Emits an empty container plus script defining attribs, products and, when the current
        /// product is in the group, product. Returns null when grouping is off, the product has no
        /// group key or no member is viewable online. Any exception is logged and "*" is returned.
        /// </summary>
        protected string CombinedProductChoice
        {
            get
            {
                try
                {
                    if (!Settings.Current.GroupProducts)
                        return null;
                    var masterGroup = _product.GroupByKey;
                    if (string.IsNullOrWhiteSpace(masterGroup))
                        return null;

                    var group = DatabaseInterface.GetGroupOf(masterGroup)?.Where(p=>p.CanBeViewOnline).ToList();
                    if (group == null || !group.Any())
                        return null;

                    var sb = new StringBuilder();

                    // afficher un petit javacript de l'arbre produit

                    sb.Append("<div id='combine-choices'></div>");

                    sb.AppendLine(@"<script>");

                    var allAttribs = new List<MiniAttrib>();

                    // liste des attributes a afficher
                    var attributesToDisplay = new HashSet<int>();
                    // Combined products gather every matrix attribute that any viewable group
                    // member has a non-blank value for; other products use only their own
                    // attributes.
                    if (_product.IsCombine)
                    {
                        foreach (var p in group)
                            foreach (var idAttributForDisplay in p.AttributeValues.Keys)
                                if (!attributesToDisplay.Contains(idAttributForDisplay))
                                {
                                    var attrib = _db.Attributs.Cache(idAttributForDisplay);
                                    if (attrib != null && attrib.IsMatrix)
                                    {
                                        // le produit a une valeur differente de null pour cette option
                                        if (!string.IsNullOrWhiteSpace(p.GetAttributValuesStr(idAttributForDisplay)))
                                            attributesToDisplay.Add(idAttributForDisplay);
                                    }
                                }
                    }
                    else
                    {
                        if (_product.AttributeValues != null)
                        foreach(var idAttributForDisplay in _product.AttributeValues.Keys)
                            if (!attributesToDisplay.Contains(idAttributForDisplay))
                            {
                                var attrib = _db.Attributs.Cache(idAttributForDisplay);
                                if (attrib != null && attrib.IsMatrix)
                                {
                                    // le produit a une valeur differente de null pour cette option
                                    if (!string.IsNullOrWhiteSpace(_product.GetAttributValuesStr(idAttributForDisplay)))
                                        attributesToDisplay.Add(idAttributForDisplay);
                                }
                            }
                    }

                    // Attributes keep the order returned by Find. Each keeps only the sorted
                    // values that at least one group member has set, so unused choices never reach
                    // the client.
                    foreach (var attrib in _db.Attributs.Find().Where(a=> a.IsMatrix && attributesToDisplay.Contains(a.Id)))
                    {
                        var miniAttrib = new MiniAttrib()
                        {
                            Id = attrib.Id,
                            Title = attrib.Name,
                            Values = new List<MiniAttribValue>()
                        };
                        foreach (var attributValue in attrib.ValuesSorted)
                        {
                            // si au moin un article existe alors on l'ajoute
                            if (group.Any(p => p.IsAttributSet(attrib.Id, attributValue.Id)))
                            {
                                miniAttrib.Values.Add(new MiniAttribValue()
                                {
                                    Id = attributValue.Id,
                                    Text = attributValue.GetTitle(Translation.Lang)
                                });
                            }
                        }

                        allAttribs.Add(miniAttrib);
                    }

                    // rajout des produits

                    sb.AppendLine(@"var attribs = " + JsonConvert.SerializeObject(allAttribs) + ";");

                    var miniProducts = new List<MiniProduct>();

                    MiniProduct current = null;
                    // The current product becomes the product variable only when it passed the
                    // viewable-online filter; otherwise that variable is not emitted.
                    foreach (var p in group)
                    {
                        var pro = new MiniProduct()
                        {
                            Id = p.Id,
                            Url = p.GetUrl(),
                            Title = p.Title,
                            Attrib = new Dictionary<int, ushort>(),
                            InStock = Math.Max(0, p.InStock)
                        };

                        // on le bind sur les filtres des options
                        foreach (var attr in allAttribs)
                        {
                            var values = p.GetAttribValues(attr.Id);
                            if (values != null && values.Count > 0)
                            {
                                pro.Attrib.Add(attr.Id, values.First());
                            }
                        }
                        miniProducts.Add(pro);

                        if (pro.Id == _product.Id)
                            current = pro;
                    }

                    sb.AppendLine(@"var products = " + JsonConvert.SerializeObject(miniProducts) + ";");
                    if (current != null)
                        sb.AppendLine(@"var product = " + JsonConvert.SerializeObject(current) + ";" );

                    sb.AppendLine(@"</script>");

                    return sb.ToString();
                }
                catch (Exception e)
                {
                    ExceptionLog.Log($"Failed to generated CombinedProductChoice for {RouteData.Values["Raw"]}", e);
                    return "*";
                }
            }
        }

        protected string CategoryPrimary
        {
            get
            {
                // Uses the root category, not the default one; null when it doesn't exist.
                var category = Db.Categories.Get(_product.IdCategoryRoot);
                if (category == null)
                {
                    return null;
                }
                return category.GetLink(false);
            }
        }

        public string Videos
        {
            get
            {
                var sb = new StringBuilder();
                // Concatenates the HTML of every video of the product and its categories, in
                // order.
                foreach (var video in _product.VideosIncludingCategories)
                {
                    sb.Append(video.ToHtml());
                }

                return sb.ToString();
            }
        }

        public bool IsInStock => _product.IsInStock();

        /// <summary>
        /// Per-store availability HTML. Combined products return null, and service products get one
        /// fixed in-stock item.
        /// </summary>
        public string Availability
        {
            get
            {
                // don't show the availablity on this page, moved to js
                if (_product.IsCombine)
                    return null;

                if (_product.Type == ProductType.Service)
                {
                    return @"<li class=in-stock>" + Translation.GetText("ProductAvailabilityNoneInventory") + "</li>";
                }

                var isStock = _product.IsInStock();

                var result = new StringBuilder();

                // With more than one active online store, each store is an li prefixed with its
                // name; otherwise a span without name.
                var isMultiStore = DatabaseInterface.GetActiveStoresOnline(SessionVariable.CurrentOrder).Count() > 1;

                var tag = isMultiStore ? "li" : "span";

                foreach (var store in DatabaseInterface.GetActiveStoresOnline(SessionVariable.CurrentOrder))
                {
                    var storeInventory = _product.GetInventoryForStore(store.Id);
                    // Stock is clamped at zero. The class is stock-available with local stock,
                    // stock-delay when the product is in stock elsewhere, else stock-not.
                    var inStock = Math.Max(0, (int) storeInventory.InStock);
                    var qtyInTransfer = (int)storeInventory.QtyInTransfer;

                    var availabilityClass = "";
                    if (inStock > 0)
                        availabilityClass = "stock-available";
                    else if (isStock)
                        availabilityClass = "stock-delay";
                    else
                        availabilityClass = "stock-not";

                    result.Append(@"<" + tag+" class=\"" + availabilityClass + "\">");

                    // Only the first matching icon is emitted, in this order: local stock,
                    // transfer, ordered, special order, then transfer on demand (multi-store and
                    // in stock elsewhere).
                    if (inStock > 0)
                    {
                        result.Append(@"<div class=""produitDispo""></div>");
                    }
                    else if (qtyInTransfer > 0)
                    {
                        result.Append(@"<div class=""produitTransfert""></div>");
                    }
                    else if (storeInventory.QtyOrdered > 0)
                    {
                        result.Append(@"<div class=""produitOrdered""></div>");
                    }
                    else if (_product.Status == ProductStatus.SpecialOrederOnly)
                    {
                        result.Append(@"<div class=""produitSpecialOrderOnly""></div>");
                    }
                    else if (isMultiStore && isStock)
                        result.Append(@"<div class=""produitTransferOnDemand""></div>");


                    if (isMultiStore)
                    {
                        result.Append(store.Name);
                        result.Append(": ");

                    }

                    // The count is shown unless it is zero for a special-order-only product. For
                    // example, a store with 0 local stock and 3 in transfer shows "0" and then the
                    // Shipping text with 3.
                    if (inStock != 0 || _product.Status != ProductStatus.SpecialOrederOnly)
                    {
                        result.AppendFormat(@"<span class=""availability availability-{0}"">{0}</span>", inStock);
                    }

                    // At most one detail span, in the same priority as the icons; the delay text
                    // appears only when the store has none but the product is in stock elsewhere.
                    if (qtyInTransfer > 0)
                    {
                        result.AppendFormat(@"<span class=""availability-transfer"">{1}: {0}</span>", qtyInTransfer, Translation.GetText("Shipping"));
                    }
                    else if (storeInventory.QtyOrdered > 0)
                    {
                        result.AppendFormat(@"<span class=""availability-ordered"">{1}: {0}</span>", storeInventory.QtyOrdered, Translation.GetText("ProductAvailabilityOrdered"));
                    } else if (_product.Status == ProductStatus.SpecialOrederOnly)
                        result.AppendFormat(@"<span class=""availability-special-order"">{0}</span>", "Sur commande seulement");
                    else if (inStock <= 0 && isStock)
                    {
                        result.AppendFormat(@"<span class=""availability-delay"">{0}</span>", Translation.GetText("ProductAvailabilityDelay"));
                    }

                    result.Append("</"+tag+">");
                }

                return result.ToString();
            }
        }

        protected string FacebookUrl
        {
            get
            {
                // Shares the absolute product URL, URL-encoded.
                return string.Format("https://www.facebook.com/sharer/sharer.php?u=" + HttpUtility.UrlEncode(UtilUrl.ToAbsoluteUrl(_product.GetUrl())));
            }
        }

        public string PinterestUrl
        {
            get
            {
                // Builds the pin link from the absolute product URL, the absolute main picture URL
                // and the raw title, each URL-encoded.
                return @"https://www.pinterest.com/pin/create/button/?url=" + HttpUtility.UrlEncode(UtilUrl.ToAbsoluteUrl(_product.GetUrl())) 
                    + @"&media=" + HttpUtility.UrlEncode(UtilUrl.ToAbsoluteUrl(_product.PictureUrl)) 
                    + @"&description=" + HttpUtility.UrlEncode(_product.Title);
            }
        }

        protected string TweeterUrl
        {
            get
            {
                // The absolute product URL fills both url and original_referer ({1}), and the
                // language is lowercased.
                return string.Format("https://twitter.com/intent/tweet?text={0}&url={1}&original_referer={1}&lang={2}", HttpUtility.UrlEncode(_product.Title), HttpUtility.UrlEncode(UtilUrl.ToAbsoluteUrl(_product.GetUrl())), Translation.Lang.ToLower());
            }
        }

        /// <summary>
        /// Does nothing unless both controls exist. A null or blank value hides the container and
        /// leaves the text untouched; otherwise the text is set, HTML-encoded by default.
        /// </summary>
        private static void SetTextHideIfEmpty( ITextControl textControl, Control container, string value, bool encode = true)
        {
            if (container != null && textControl != null)
            {
                if (value == null || string.IsNullOrWhiteSpace(value))
                {
                    container.Visible = false;
                }
                else
                {
                    textControl.Text = encode ? HttpUtility.HtmlEncode(value) : value;
                }
            }
        }

        /// <summary>
        /// Visibility class for the product being in the session wishlist; a missing wishlist
        /// counts as not containing it.
        /// </summary>
        [Obsolete]
        protected string VisibilityIsInWishlish => UtilWeb.VisilityClass(SessionVariable.CurrentWishlist?.ContainsKey(_product.Id) ?? false);

        /// <summary>
        /// Inverse of the previous class, with the same null handling.
        /// </summary>
        [Obsolete]
        protected string VisibilityIsNotInWishlish => UtilWeb.VisilityClass(!(SessionVariable.CurrentWishlist?.ContainsKey(_product.Id) ?? false));
    }
}
