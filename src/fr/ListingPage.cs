/*
 * Renders a shop product-listing page (category, brand, promotion, search or 404 fallback) as
 * server-built HTML plus JavaScript variables. Page_Load settles which ProductListing describes
 * the request: it is built from a 404 URL's words, taken from Context.Items, or parsed from the
 * path, and it redirects to the canonical URL when they differ. It then fills _cat and _promotion,
 * binds the sub-category and product templates and the filter menus. Page_PreRender and the
 * markup-bound properties (title, pagination, menus) read that state afterwards, so they depend on
 * Page_Load having run first.
 */
using System;
using Oblelor;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using System.Threading;
using Oblelor.Database;
using Pos.Shared;
using Settings = Pos.Shared.Settings;
using WebSite.Models;
using ScriptManagerExtentions = WebSite.ScriptManagerExtentions;

namespace WebSite.Fr
{
    public class ListingPage : Page
    {
        /// <summary>
        /// Pixel size passed to picture URL builders for the small thumbnail strip.
        /// </summary>
        public const int ImageSizeMini = 50;
        /// <summary>
        /// Pixel size of the primary listing image, also used as the high-resolution source of each
        /// thumbnail.
        /// </summary>
        public const int ImageSizeListing = 300;

        /// <summary>
        /// Set once in Page_Load and read by almost every other member; nothing else on the page
        /// works before it is assigned.
        /// </summary>
        protected ProductListing ProductListing;
        private static readonly Type _productListSortingType = typeof(ProductListSorting);
        /// <summary>
        /// Current category, set in Page_Load or by BindCategoryTemplate; stays null for search,
        /// brand-only or root listings.
        /// </summary>
        private Category _cat;
        private Promotion _promotion;
        /// <summary>
        /// Total matching products and the 1-based range shown on the current page, filled by
        /// BindProductTemplate for the markup.
        /// </summary>
        protected int TotalProducts;
        protected int ProductIndexStart;
        protected int ProductIndexEnd;
        protected HtmlSelect lstSorting;
        protected Literal lblFilters;
        protected Literal subCategoryTemplate;
        protected HtmlGenericControl sectionProducts;
        protected Literal productTemplate;
        protected Literal templatePromotion;
        protected Literal templateOutOfStock;
        protected Literal templatePreOrder;
        protected Literal templateNew;
        protected Literal templatePoint;
        /// <summary>
        /// Settings are read through Db, so they follow whichever database Db resolved to.
        /// </summary>
        public  ISettings Settings => Db.Settings;

        public IDatabase Db { get; } = GlobalDb.DefaultNotNull;

        #region Page events
        protected void Page_Load(object sender, EventArgs e)
        {
            Trace.Warn("Start Load");
            // A "404" query value holds the path that was not found; it is resolved against the
            // current URL so relative paths work.
            if (Request.QueryString["404"] != null)
            {
                var uri = new Uri(Request.Url, Request.QueryString["404"]);
                ProductListing = new ProductListing(Db);

                //Find product name, category & search term.
                HashSet<string> queryParts = new HashSet<string>(HttpUtility.UrlDecode(uri.PathAndQuery).Split(":/.;-_?&= ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                // Splitting on punctuation and spaces turns a path such as
                // "/fr/product_info.php?products_id=12&name=red-shoe" into words; the HashSet
                // drops duplicates, and these removals strip routing noise, leaving 12, red and
                // shoe as the search terms.
                queryParts.Remove("fr");
                // Remove returns true only if "en" was among the words, which switches the listing
                // language.
                if (queryParts.Remove("en"))
                    ProductListing.Lang = "en";
                queryParts.Remove("cata");
                queryParts.Remove("product");
                queryParts.Remove("info");
                queryParts.Remove("php");
                queryParts.Remove("manufacturers");
                queryParts.Remove("id");
                queryParts.Remove("action");
                queryParts.Remove("buy");
                queryParts.Remove("now");
                queryParts.Remove("products");
                queryParts.Remove("page");
                queryParts.Remove("sort");
                queryParts.Remove("name");
                queryParts.Remove("add");

                // The remaining words become a search, so the 404 page still shows related
                // products.
                ProductListing.SearchQuery = string.Join(" ", queryParts);
                UserMessage.AddMessage(MsgCategory.WebErrorPage, "La page n'existe plus: " + uri, "Page non trouvée :(");
                // The status is set after the message so the response stays a real 404 for
                // crawlers while still rendering the listing.
                Response.StatusCode = 404;
            }
            else
            {
                // An order already tied to a store is reset to store 0 whenever store picking is
                // off.
                if (SessionVariable.CurrentOrder.IdStore != 0 && !Settings.PickStoreEnable)
                {
                    // si choix magasin non activé, le magasin par défaut pour la commande en ligne doit être 0 (tous les magasins)
                    SessionVariable.CurrentOrder.IdStore = 0;
                }

                // Another handler may have already parsed the URL and stored the listing in
                // Context.Items; the path is parsed again only when it did not.
                ProductListing = Context.Items["ProductListing"] as ProductListing;
                if (ProductListing == null)
                {
                    ProductListing = new ProductListing(HttpContext.Current.Request.Url.AbsolutePath, Db);
                }

                // ToUrl gives the canonical form of the listing, used both for the redirect check
                // and for the canonical link below.
                var listingUrl = ProductListing.ToUrl();

                // Paths with "?" are never redirected; otherwise both sides are URL-decoded and
                // compared ignoring case, so "/Cat%C3%A9gorie" and "/catégorie" match and no
                // redirect loop happens for encoding or case alone.
                if (ProductListing.AbsolutePath != null && !ProductListing.AbsolutePath.Contains("?") && !HttpUtility.UrlDecode(ProductListing.AbsolutePath).Equals(HttpUtility.UrlDecode(listingUrl), StringComparison.CurrentCultureIgnoreCase))
                {
                    // redirect if request url is not the same
                    string message = "Listing url is not the same: " + ProductListing.AbsolutePath + " vs " + listingUrl + ". Lang:" + Translation.Lang;
                    Response.AddHeader("X-Oblelor-Redirect", message);
                    Pos.LogFile.Log("redirect", message, true, true);
                    // A 301 to the canonical URL; the early return skips all binding because the
                    // response is already finished.
                    Response.RedirectPermanent(listingUrl);
                    return;
                }
                // Stored for the layout to build the language-switch link.
                Page.Items["otherLang"] = ProductListing.ToUrlWithLang(Translation.LangInverted);
            

                // Listings combining several filters are kept out of search indexes to avoid
                // indexing every filter combination.
                if (ProductListing.HasMoreThanOneFilter)
                {
                    Response.Headers.Add("x-robots-tag", "noindex, nofollow");
                }
                // Remembered in session so other pages can link back to this listing.
                SessionVariable.LastCategoryVisited = listingUrl;

                var linkCanonical = new HtmlLink { Href = Pos.Shared.Settings.Current.GetFullUrl(listingUrl) };
                linkCanonical.Attributes.Add("rel", "canonical");
                Header.Controls.Add(linkCanonical);

                var s = ProductListing.Description();
                if (!String.IsNullOrWhiteSpace(s))
                {
                    // The meta description is cut to its first 160 characters.
                    if (s.Length > 160) s = s.Substring(0, 160);
                    var metaDescription = new HtmlMeta { Name = "description", Content = s };
                    Header.Controls.Add(metaDescription);
                }
            }

            try
            {
                // The product markup is rebuilt on every request, so it is not kept in view state.
                productTemplate.EnableViewState = false;
                var bodyClass = new HashSet<string>();

                // body class to remember last cat visited to set the correct top menu as active 
                if (ProductListing.IdCategory != 0)
                {
                    _cat = Db.Categories.Get(ProductListing.IdCategory);
                    // The current category and each ancestor above id 1 become body classes, e.g.
                    // category 42 under 7 under 1 gives "category-no-42 category-no-7
                    // page-listing", letting the script mark the matching top menu active.
                    bodyClass.Add("category-no-" + ProductListing.IdCategory);
                    if (_cat != null)
                        bodyClass.UnionWith(_cat.IdCategoryParents.Where(id => id > 1).Select(id => "category-no-" + id));
                }
                bodyClass.Add("page-listing");
                ScriptManagerExtentions.SetBodyClass(ClientScript, string.Join(" ", bodyClass));

                if (ProductListing.IdPromotion != 0)
                {
                    Trace.Warn("Get Promo " + ProductListing.IdPromotion);
                    // Loaded here so ListingTitle and Description can use it during PreRender.
                    _promotion = DatabaseInterface.GetPromotion(ProductListing.IdPromotion);
                }
                // Adds both a robots meta tag and the header; this also covers the 404 branch,
                // which skipped the earlier header.
                if (ProductListing.HasMoreThanOneFilter)
                {
                    var metaRobots = new HtmlMeta { Name = "robots", Content = "noindex,nofollow" };
                    Header.Controls.Add(metaRobots);
                    Response.Headers.Add("x-robots-tag", "noindex, nofollow");
                }

                if (ProductListing.SearchQuery != null)
                {
                    // The search term is JavaScript-string-encoded before being placed inside the
                    // double quotes, so quotes or backslashes in the query cannot end the literal.
                    ClientScript.RegisterStartupScript(GetType(), "searchterm", "var _SearchTerm = \"" + HttpUtility.JavaScriptStringEncode(ProductListing.SearchQuery) + "\";", true);
                    // The pixel script reads _SearchTerm, so it is registered after the script
                    // that defines that variable.
                    if (!String.IsNullOrWhiteSpace(Settings.FacebookPixel))
                        ClientScript.RegisterStartupScript(GetType(), "fbpixelsearch", "fbq('track', 'Search', { content_name: _SearchTerm });", true);
                }

                if (subCategoryTemplate != null)
                {
                    Trace.Warn("subCategoryTemplate");
                    subCategoryTemplate.EnableViewState = false;
                    var currentCategory = Db.Categories.Get(ProductListing.IdCategory);
                    // Without a category the root is used, so currentCategory is never null below.
                    if (currentCategory == null)
                        currentCategory = Db.Categories.GetRoot();
                    else if (currentCategory.WithoutProduct && currentCategory.IdChildren.Count == 0)
                    {
                        // Category is left empty. fix this.
                        currentCategory.WithoutProduct = false;
                        // A category flagged as having no products but with no children would
                        // render an empty page, so the flag is cleared and saved to the database
                        // during this request.
                        currentCategory.Save();
                    }
                    // Category pages that list sub-categories instead of products hide the sorting
                    // controls with an injected style and render sub-category tiles;
                    // BindCategoryTemplate also sets _cat.
                    if (!ProductListing.IsSearchQueryDefined && currentCategory.WithoutProduct)
                    {
                        var style = new HtmlGenericControl("style") { InnerHtml = ".sorting-controls { display: none}" };
                        Page.Header.Controls.Add(style);
                        _cat = BindCategoryTemplate(currentCategory);
                    }
                    else
                        subCategoryTemplate.Visible = false;
                }

                // Must run after the sub-category step because it checks _cat.WithoutProduct to
                // decide whether to hide the products section.
                BindProductTemplate();



                // Sorting
                if (lstSorting != null)
                {
                    foreach (ListItem li in lstSorting.Items)
                    {
                        // Each option value must be a ProductListSorting member name; Enum.Parse
                        // throws on any other value, which the catch below logs and rethrows.
                        var sorting = (ProductListSorting)Enum.Parse(_productListSortingType, li.Value);
                        // The active sort is selected, and every other option gets a data-url to
                        // navigate to that sort.
                        if (sorting == ProductListing.Sorting)
                            lstSorting.SelectedIndex = lstSorting.Items.IndexOf(li);
                        else
                            li.Attributes["data-url"] = ProductListing.ToUrlWithSorting(sorting);
                    }
                }

                // Left menu attribute 
                if (lblFilters != null)
                {
                    Trace.Warn("Binding filters");
                    // The literal's original text serves as the per-filter template and is then
                    // replaced by the rendered brand and attribute filters.
                    var template = lblFilters.Text;
                    var sbFilters = new StringBuilder();
                    sbFilters.Append(ProductListing.RenderFilterByBrand(template));

                    sbFilters.Append(ProductListing.RenderFilterByAttribute(Page, template));

                    lblFilters.Text = sbFilters.ToString();
                }

                // Builds a JavaScript object literal of online stores, e.g.
                // {'3':'North','5':'South'}, with names JavaScript-string-encoded for the single
                // quotes.
                var stores = string.Join(",", DatabaseInterface.GetActiveStoresOnline(SessionVariable.CurrentOrder).Select(s => string.Format("'{0}':'{1}'", s.Id, HttpUtility.JavaScriptStringEncode(s.Name))));
                ClientScript.RegisterStartupScript(GetType(), "storesName", "var storesName = {" + stores + "};", true);


                ProductListing.CheckFilterByPrice(this);

                Trace.Warn("end page load");
            }
            catch (Exception ex)
            {
                // The failing listing path is logged, and the bare throw keeps the original stack
                // trace.
                ExceptionLog.Log("Error in Listing page " + ProductListing.AbsolutePath, ex);
                throw;
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Runs after Page_Load, so ListingTitle can use _cat and _promotion; Page.Items keeps
            // the raw title while Page.Title gets the HTML-encoded one.
            var title = ListingTitle + " | " + Settings.Name;
            Page.Items["title"] = title;
            Page.Title = HttpUtility.HtmlEncode(title);
        }


        /// <summary>
        /// The category to render.
        /// </summary>
        /// <returns>Category to show</returns>
        private Category BindCategoryTemplate(Category category)
        {
            // The literal's original text is a format template: {0} title, {1} sub-category
            // description, {2} URL, {3} image URL, {4} "rel=nofollow" when the follow flag from
            // ToUrlWithCategory is true.
            string template = subCategoryTemplate.Text;
            var sb = new StringBuilder();
            // Only children that contain at least one product of the current listing are kept, so
            // empty sub-categories are never shown.
            var subCategories = category.GetChildren().Where(subCategory => ProductListing.Products.Any(p => p.IdCategoriesComplete.Contains(subCategory.Id))).ToList();
            // A category that has products and exactly one non-empty child renders no tiles,
            // leaving the template text empty.
            if (category.WithoutProduct == true || subCategories.Count != 1)
            {
                foreach (var subCategory in subCategories)
                {
                    if (ProductListing.Products.Any(p => p.IdCategoriesComplete.Contains(subCategory.Id)))
                    {
                        bool follow;
                        string url = ProductListing.ToUrlWithCategory(subCategory.Id, out follow);
                        var idCategory = subCategory.Id;
                        // The tile image is chosen from the products of that sub-category;
                        // idCategory is copied into a local before the lambda uses it.
                        sb.AppendFormat(template, subCategory.Title, subCategory.DescriptionSubCat, url, subCategory.GetImageUrl(ProductListing.Products.Where(p => p.IdCategoriesComplete.Contains(idCategory))), follow ? "rel=nofollow" : null);
                    }
                }
            }
            subCategoryTemplate.Text = sb.ToString();
            // Always returns the category passed in; the caller stores it in _cat.
            return category;
        }

        private void BindProductTemplate()
        {
            // Category pages that show only sub-categories hide the products section but still
            // publish the title and breadcrumb as _listing for the scripts.
            if (!ProductListing.IsSearchQueryDefined && _cat != null && _cat.WithoutProduct && sectionProducts != null)
            {
                sectionProducts.Visible = false;
                Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_listing", new ListingApi { Title = ListingTitle, Breadcrumb =  ProductListing.GetBreadcumbLinks(), });
                return;
            }

            Trace.Warn("Binding product template");
            var template = productTemplate.Text;
            // Optional badge templates are null when their control is absent, and RenderProduct
            // then leaves that badge out.
            var templatePromotion = this.templatePromotion?.Text;
            var templateOutOfStock = this.templateOutOfStock?.Text;
            var templatePreOrder = this.templatePreOrder?.Text;
            var templateNew = this.templateNew?.Text;
            var templatePoint = this.templatePoint?.Text;

            var sb = new StringBuilder();
            var products = ProductListing.GetProductSorted();
            var productsApi = new List<ProductApi>();
            TotalProducts = products.Count;
            var maxNbOfProductPerPage = MaxNbOfProductPerPage;
            // Page -1 means "view all" and starts at 0; e.g. 24 per page, page 2 and 60 products
            // give indexStart 48, ProductIndexStart 49 and ProductIndexEnd min(72, 60) = 60.
            var indexStart = ProductListing.Page == -1 ? 0 : ProductListing.Page*maxNbOfProductPerPage;
            ProductIndexStart = indexStart + 1;
            ProductIndexEnd = Math.Min(indexStart + maxNbOfProductPerPage, TotalProducts);
            // With no products, the range shows 0 to 0 instead of 1 to 0.
            if (TotalProducts == 0)
                ProductIndexStart = ProductIndexEnd = 0;
            int i;
            var cart = SessionVariable.CurrentOrder;
            // Stops at the page size or the end of the list; a page past the end renders nothing
            // and falls through to the "no product" message.
            for (i = 0; i < maxNbOfProductPerPage && TotalProducts > indexStart + i; i++)
            {
                var p = products[indexStart + i];
                sb.Append(RenderProduct(p, template, templatePromotion, templateOutOfStock, templatePreOrder, templateNew, templatePoint));

                // Each rendered product is also sent to the client script as a ProductApi, so the
                // script data matches the visible page.
                productsApi.Add(new ProductApi(p, Translation.Lang, cart));
            }
            if (i == 0)
            {
                sb.Append("<span class=noresult>Aucun produit</span>");
            }
            productTemplate.Text = sb.ToString();
            if (lstSorting != null)  // possible store id = 0 so not found element
                lstSorting.Visible = i > 3;

            var apiRequest = new ListingApi
            {
                Title = ListingTitle,
                Breadcrumb = ProductListing.GetBreadcumbLinks(),
                Products = productsApi,
            };

            Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_listing", apiRequest);
        }


        #endregion

        #region HTML Render
        /// <summary>
        /// Static so other pages can render a product with their own templates; session state is
        /// read through SessionVariable, not through a page instance.
        /// </summary>
        public static string RenderProduct(Product oProduct, string template, string templatePromotion, string templateBo, string templatePreOrder, string templateIsNew, string templatePoints)
        {
            if (template == null)
                return null;

            var db = GlobalDb.DefaultNotNull;
            var settings = Pos.Shared.Settings.Current;
            var name = oProduct.TitleWeb;

            // Render Price HTML
            var sb = new StringBuilder();

            // rebate comes only from the single-product promotion; a group promotion with a higher
            // percentage replaces globalPromo for the badge and points, but the displayed price
            // still uses the single rebate.
            var promo = SessionVariable.CurrentOrder.GetBestPromotion(oProduct);
            Promotion globalPromo = promo.SinglePromo;
            decimal rebate = default(decimal);
            if (globalPromo != null)
                rebate = globalPromo.RebateAmount(oProduct);
            if ((promo.GroupPromo != null) && (promo.GroupPercentage > promo.SinglePercentage))
                globalPromo = promo.GroupPromo;
            // The price block is wrapped in schema.org Offer microdata, with the currency fixed to
            // CAD.
            sb.AppendFormat(@"<div itemprop=""offers"" itemscope itemtype=""http://schema.org/Offer""><meta itemprop=""priceCurrency"" content=""CAD"" />");

            // The currency format follows the current culture; e.g. price 20 with rebate 5 shows
            // 20 struck through and 15 as the discounted price.
            if (rebate != 0)
            {
                sb.AppendFormat("<del class=\"price-original\">{0:c}</del> " +
                    "<span class=\"price-discount\" itemprop=\"price\" value=\"{1}\">{1:c}</span>", oProduct.Price, oProduct.Price - rebate);
            }
            else if (oProduct.Price != 0)
            {
                var s = $"{oProduct.Price:c}";
                // Products with a higher PriceMax show a range such as "10,00 $ - 25,00 $"; a zero
                // price with no rebate leaves only the empty Offer wrapper.
                if (oProduct.PriceMax > oProduct.Price)
                    s += $" - {oProduct.PriceMax:c}";
                sb.AppendFormat("<span itemprop=\"price\" value=\"{0}\">{2} {1}</span>", oProduct.Price, "<span class=cur>CAD</span>", s);
            }
            sb.AppendFormat("</div>");
            var price = sb.ToString();

            // Brand 
            string brand = null;
            string brandName = null;
            var manufacturer = oProduct.CategoryBrand;
            // Only active brands are linked; the link comes from a new listing filtered on that
            // brand alone, so the current filters are not carried over.
            if (manufacturer != null && manufacturer.Active)
            {
                var brandListing = new ProductListing(db);
                brandListing.AddBrand(manufacturer.Id);
                brandName = manufacturer.Title;
                brand = $"<div itemprop=\"brand\" class=\"product-brand\"><a href=\"{brandListing.ToUrl()}\">{manufacturer.Title}</a></div>";
            }


            var productUrl = oProduct.GetUrl();

            // Image
            sb.Clear();
            sb.AppendFormat(@"<a href=""{0}""><img itemprop=""image"" class=""product-image-primary""  src=""{1}"" alt=""{2}"" /></a>",
                                    productUrl, oProduct.GetPictureUrl(ImageSizeListing), HttpUtility.HtmlEncode(oProduct.Title));
            sb.Append("<div class='product-images-small'>");
            StringBuilder imagesSmall = new StringBuilder();

            int imageCount = 0;
            // At most five pictures are used; the video loop keeps counting from the same
            // imageCount.
            foreach (var idPicture in oProduct.PicturesIncludingCategories)
            {
                imagesSmall.AppendFormat(@"<img class='product-image-small product-image-index-{0}' alt=""{1}""
src=""{2}"" data-hi-rez=""{3}"" onclick=""swapImageWithParent(this)""  />", imageCount, HttpUtility.HtmlEncode(oProduct.Title), 
                    Product.GetUrlPicture(idPicture, oProduct.TitleWeb, ImageSizeMini), Product.GetUrlPicture(idPicture, oProduct.TitleWeb, ImageSizeListing));
                imageCount++;
                if (imageCount == 5)
                    break;
            }
            foreach(var video in oProduct.VideosInherited)
            {
                imagesSmall.AppendFormat(@"<img class='product-image-small product-image-index-{2}' alt=""{0}""
src=""{1}"" onclick=""swapImageWithParent(this)""  />", HttpUtility.HtmlEncode(oProduct.Title), video.GetThumbmailUrl(), imageCount);
                imageCount++;
                if (imageCount == 5)
                    break;
            }

            // The thumbnail strip is emitted only when there is more than one thumbnail; otherwise
            // the wrapper div stays empty.
            if (imageCount > 1)
                sb.Append(imagesSmall);
            sb.Append("</div>");
            var image = sb.ToString();

            // Description
            string description = oProduct.Description;
            // The description is cut to its first 200 characters.
            if (description != null && description.Length > 200)
                description = description.Substring(0, 200);

            // Acheter

            
            var addToCart = new StringBuilder();
            string title = null;
            addToCart.Append("<div class=\"product-add-to-cart\" ");
            
            // The four branches pick the button behaviour: combined products go to the product
            // page, items that cannot be added call addToCart with the third argument true,
            // zero-priced items go to the product page, and all others add to cart directly.
            if (oProduct.IsCombine)
            {   // pas d'option sur le produit. Prendre les options.
                // title holds the whole title and onclick attribute text; it is also passed to the
                // template as {15}, and stays null in the cannot-add branch.
                title = $"title=\"{oProduct.GetTitleNoExtra()}\" onclick=\"document.location='{oProduct.GetUrl()}'\"";
                addToCart.Append(title);
            }
            else if (!oProduct.CanBeAddedToCart(SessionVariable.CurrentOrder))
            {
                addToCart.AppendFormat("title=\"{1}\" onclick=\"addToCart({0}, this, true)\"><div class=\"product-add-to-cart-delay\"></div>", oProduct.Id, InternetOrder.OutOfStockText);
            }
            else if (oProduct.Price == 0)
            {
                title = $"title=\"{oProduct.GetInventoryHtmlForAllStores()}\" onclick=\"document.location='{oProduct.GetUrl()}'\"";
                addToCart.Append(title);
            }
            else
            {
                title = $"title=\"{Translation.GetText("AddToCart") + oProduct.GetInventoryHtmlForAllStores()}\" onclick=\"addToCart({oProduct.Id}, this)\"";
                addToCart.Append(title);
            }
            addToCart.Append(">");
            addToCart.AppendFormat("</div>");
            var addToCartHtml = addToCart.ToString();


            // Promotion 
            var promotionHtml = new StringBuilder();
            if (templatePromotion != null && globalPromo != null)
            {
                promotionHtml.AppendFormat(templatePromotion, HttpUtility.HtmlEncode(globalPromo.DescriptionShort), HttpUtility.HtmlEncode(globalPromo.Description));
            }


            // Product not in stock 
            string htmlNotInStock = null;
            // The sold-out tag appears only when the store setting blocks adding out-of-stock
            // items.
            if (!oProduct.IsInStock(SessionVariable.CurrentOrder) && settings.PreventAddToCartIfOutOfStock)
                htmlNotInStock = $" <span class=cartNotInStockShort itemprop=\"availability\" content=\"http://schema.org/SoldOut\">{Translation.GetText("CartNotInStockShort")}</span>";


            // Product pre-order
            string htmlBackOrder = null;
            string htmlPreOrder = null;
            // Pre-order takes precedence, and the back-order template is used only for enabled
            // inventory items that are out of stock, so at most one of the two is set.
            if (oProduct.IsPreOrder && templatePreOrder != null)
            {
                // The availability date is shown as day and short month in the thread's culture.
                htmlPreOrder = String.Format(templatePreOrder, oProduct.AvailableAt.ToString("d MMM", Thread.CurrentThread.CurrentCulture));
            }
            else if (!oProduct.IsInStock(SessionVariable.CurrentOrder) && oProduct.Type == ProductType.Inventory && oProduct.Status != ProductStatus.Disabled)
            {
                htmlBackOrder = templateBo;
            }

            // Nouveauté
            string htmlNew = null;
            if (oProduct.IsNewProduct() && templateIsNew != null)
            {
                htmlNew = templateIsNew;
            }


            // Category
            string categoryName = db.Categories.Get(oProduct.IdCategoryDefault)?.Title;

            // Points
            string htmlPoints = null;
            if (templatePoints != null)
            {
                int points = 0;
                // Points are computed on a one-unit order line at the discounted price, using only
                // point promotions that apply to the current order.
                if (DatabaseInterface.HasPoint && SessionVariable.CurrentOrder.CanHavePoints){
                    var pointPromotions = Promotion.FilterByContext(Promotion.FilterByPoints(DatabaseInterface.GetPromotions()), SessionVariable.CurrentOrder);
                    points = OrderLine.ValueToPoints(new OrderLine{IdProduct = oProduct.Id, Quantity = 1, PromotionActive = globalPromo, UnitPriceOverrided = oProduct.Price - rebate}.ComputePointsValue(pointPromotions));
                }
                if (points == 0)
                    htmlPoints = null;  // pas d'affichage de point si on échange les points à gauche et à droite
                else
                    htmlPoints = String.Format(templatePoints, points * (decimal)settings.StampExchangeValue / settings.StampExchangeNb);
            }
            // Template slots: {0} id, {1} name, {2} price, {3} brand link, {4} URL, {5} images,
            // {6} description, {7} cart button, {8} promotion, {9} sold-out, {10} primary image
            // URL at the configured size, {11} encoded name, {12} back-order, {13} pre-order, {14}
            // new, {15} title attributes, {16} brand name, {17} product, {18} category name, {19}
            // points, {20} encoded short title.
            return String.Format(template, oProduct.Id,
                                            name, price, brand,
                                            productUrl,
                                            image, description,
                                            addToCartHtml, promotionHtml, htmlNotInStock, oProduct.GetPictureUrl(settings.DisplayProductPrimaryImageSize), HttpUtility.HtmlEncode(name), htmlBackOrder, htmlPreOrder, htmlNew, title, brandName, oProduct, categoryName, htmlPoints, 
                                            HttpUtility.HtmlEncode(oProduct.GetTitleNoExtra()));

        }

        #endregion

        #region Properties


        /// <summary>
        /// Page -1 ("view all") raises the page size to 1000; otherwise the configured page size is
        /// used.
        /// </summary>
        public int MaxNbOfProductPerPage
        {get{
                if (ProductListing.Page == -1)
                    return 1000;
                return Settings.NbProductsPerPage;
            }
        }

        public string PromotionItems
        {
            get
            {
                // Returns null unless the listing is a discount, liquidation or promotions
                // listing.
                if (ProductListing.IsDiscount || ProductListing.IsLiquidation || ProductListing.IsPromos)
                {
                    if (ProductListing.IdPromotion != 0)
                    {
                        // A specific promotion renders alone, or as null if it no longer exists.
                        return DatabaseInterface.GetPromotion(ProductListing.IdPromotion)?.ToHtml();
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        var promos = Promotion.FilterByContext(Promotion.FindAll(), SessionVariable.CurrentOrder);

                        foreach (var p in promos)
                        {
                            // Liquidations match liquidation or general promotions listings, and
                            // discounts match discount or general promotions listings, so a
                            // general listing shows both kinds.
                            if (p.IsLiquidation && (ProductListing.IsLiquidation || ProductListing.IsPromos) ||
                                p.IsDiscount && (ProductListing.IsDiscount || ProductListing.IsPromos))
                            {
                                sb.Append(p.ToHtml());
                            }
                        }
                        return sb.ToString();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// HTLM 5 Pagination si le listing de plusieurs pages. (1 2 3 4 5 ... > >> )
        /// </summary>
        protected string RenderPagination{
            get
            {
                var sb = new StringBuilder();
                var pageSize = MaxNbOfProductPerPage;
                // Pagination is rendered only when the products do not fit on one page; otherwise
                // an empty string is returned.
                if (TotalProducts > pageSize)
                {
                    // e.g. 50 products at 24 per page gives Ceiling(2.08) = 3 pages.
                    var pageCount = (int)Math.Ceiling(TotalProducts / (double) pageSize);
    
                    sb.Append("<ul class=pagination>");
                    if (ProductListing.Page > 0)
                        sb.AppendFormat("<li><a class='pagination-previous' rel=prev href=\"{0}\">{1}</a></li>", ProductListing.ToUrlAtPage(ProductListing.Page - 1), Translation.GetText("CategoryPagePrevious"));
    
                    // Off-line pages
                    for (var i = 0; i < pageCount; i++)
                    {
                        // Shows the first page, the last page and pages within four of the current
                        // one; e.g. 20 pages with current index 10 give 1, 7 to 15, and 20, with
                        // no marker for the gaps.
                        if (i == 0 || i == pageCount - 1 || (i >= ProductListing.Page - 4 && i <= ProductListing.Page + 4))
                        {
                            if (i == ProductListing.Page)
                                sb.AppendFormat("<li class=\"pagination-active\"><span>{0}</span></li>", i + 1);
                            else
                                sb.AppendFormat("<li><a href=\"{1}\">{0}</a></li>", i + 1, ProductListing.ToUrlAtPage(i));
                        }
                    }
    
                    // The "view all" link points to page -1, which MaxNbOfProductPerPage treats as
                    // a page of 1000.
                    sb.AppendFormat("<li><a class='pagination-view-all' href=\"{0}\">{1}</a></li>", ProductListing.ToUrlAtPage(-1), Translation.GetText("FilterAll"));
    
                    if (ProductListing.Page < (pageCount - 1))
                        sb.AppendFormat("<li><a class='pagination-next' rel=next href=\"{0}\">{1}</a></li>", ProductListing.ToUrlAtPage(ProductListing.Page + 1), Translation.GetText("CategoryPageNext"));
                    sb.AppendLine("</ul>");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Pagination HTLM5 sous la forme x de 5 (< 1 de 5 >) 
        /// </summary>
        protected string RenderPaginationXofY
        {
            get
            {
                var sb = new StringBuilder();
                var pageSize = MaxNbOfProductPerPage;
                // Same page count rule as RenderPagination, shown as arrows around "page X de Y".
                if (TotalProducts > pageSize)
                {
                    var pageCount = (int)Math.Ceiling(TotalProducts / (double)pageSize);

                    if (ProductListing.Page > 0)
                        sb.AppendFormat("<a class=\"arrowBefore\" href=\"{0}\"><img src=\"/img/flecheGauche.png\" alt=\"{1}\"></a>", 
                            ProductListing.ToUrlAtPage(ProductListing.Page - 1), Translation.GetText("CategoryPagePrevious"));

                    sb.AppendFormat("<p>page <span class=\"pagePresente\">{0}</span> de <span class=\"totalPage\">{1}</span></p>", ProductListing.Page + 1, pageCount);

                    if (ProductListing.Page < (pageCount - 1))
                        sb.AppendFormat("<a class=\"arrowAfter\" href=\"{0}\"><img src=\"/img/flecheDroite.png\" alt=\"{1}\"></a>", ProductListing.ToUrlAtPage(ProductListing.Page + 1), Translation.GetText("CategoryPageNext"));
                }
                return sb.ToString();
            }
        }

        protected string ListingTitle
        {
            get
            {
                // The title follows a fixed priority: new, promotions, favourites, a loaded
                // promotion, brands, search, category, and finally the shop title.
                if (ProductListing.IsNew)
                    return Translation.GetText("CategoryNew");
                if (ProductListing.IsPromos)
                    return  Translation.GetText("GlobalPromotion");
                if (ProductListing.IsFavorite)
                    return Translation.GetText("StarProduct");
                if (_promotion != null)
                    return _promotion.DescriptionShort;
                string title;
                if (ProductListing.IdBrands != null)
                {
                    // Brand titles are joined and trimmed to 100 characters; a missing brand
                    // category gives an empty entry. This is the only branch that reaches the
                    // final return.
                    lock (ProductListing)
                    {
                        title = Translation.GetText("GlobalProducts") + "  " + Util.StringTrimMaxLength(string.Join(", ", ProductListing.IdBrands.Select(id => Db.Categories.Get(id)?.Title)), 100);
                    }
                }
                else if (ProductListing.IsSearchQueryDefined)
                    return Translation.GetText("SearchResult") + " : " + ProductListing.SearchQuery;
                else if (_cat != null && _cat.Id > 1)
                    return _cat.GetTitleFull();
                else
                    return Translation.GetText("OnlineShop");
                return title;
            }
        }

        /// <summary>
        /// Null when no category is set, e.g. for search or brand listings.
        /// </summary>
        public string Breadcrumb => _cat?.GetBreadcrumb(ProductListing);


        protected string Description
        {
            get
            {
                // The category description wins; the promotion description is used only when there
                // is no category.
                if (_cat != null)
                    return _cat.Description;
                return _promotion?.Description;
            }
        }

        protected string RenderMenuForSubCategory => ProductListing.RenderFilterByCategory();


        protected string RenderCategoryMenu
        {
            get
            {
                var sb = new StringBuilder();
                // When no category is set, id 1 is passed as the current category.
                MP.AddCategoriesToMenu(sb, 0, Db.Categories.GetRoot(), Db.Categories.Get(_cat?.Id ?? 1), null);
                return sb.ToString();
            }
        }
        protected string RenderFilterByBrand => ProductListing.RenderFilterByBrand();

        protected string RenderFilterByPrice => ProductListing.RenderFilterByPrice();

        protected string RenderFilterByAttribute => ProductListing.RenderFilterByAttribute(Page);



        /// <summary>
        /// Is there any absolute parent category (identify in the url), if not LISTING
        /// return htmllist of category for mobile popup for same level category. Returns null if empty.
        /// </summary>
        protected string RenderMenuForSubCategoryOfCurrent
        {
            get
            {
                // Unlike RenderCategoryMenu, this reads the category id from the listing, not from
                // _cat.
                var current = Db.Categories.Get(ProductListing.IdCategory);
                
                // disable sub-category menu if currently displaying promotion or root.
                if (current == null || current.Id == DatabaseCategory.IdRoot)
                    return null;
                var sb = new StringBuilder();
                // The header link is added only for categories above id 1.
                if (current.Id > 1)
                    sb.AppendFormat("<a href=\"{1}\" class=menuLeftHeader>{0}</a>", HttpUtility.HtmlEncode(current.Title), current.GetUrl());
                sb.AppendFormat("<div class=menuLeftSection>");

                var nb = MP.AddCategoriesToMenu(sb, 0, current, current, ProductListing);
                // Null when the call reports no entries, so the markup can omit the whole block.
                if (nb == 0)
                    return null;
                sb.Append("</div>");
                return sb.ToString();
            }
        }


        protected string RenderRemoveFilters
        {
            get
            {
                // Traces the listing URL before the remove-filter links are built.
                Context.Trace.Warn("before RenderRemoveFilters: " + ProductListing.ToUrl());
                return ProductListing.RenderRemoveFilters();
            }
        }
        #endregion


        #region Render Object

        /// <summary>
        /// The markup helpers return the given HTML or null, so a markup block renders only under
        /// its condition; this one checks the in-store availability filter.
        /// </summary>
        protected string ReturnIfAvaiableInStoreSelected(string html)
        {
            if (!ProductListing.IsFilterAvailableInStore)
                return null;
            return html;
        }

        protected string LinkAttributesToogle(int idAttrib)
        {
            // Without a value, the attribute toggle uses value 1, the same value
            // ReturnIfAttribSelected tests.
            return LinkAttributesToogle(idAttrib, 1);
        }

        protected string LinkAttributesToogle(int idAttrib, ushort value)
        {
            return ProductListing.ToUrlToogleAttrib(idAttrib, value);
        }

        protected string ReturnIfAttribSelected(string html, int idAttrib)
        {
            // Checks whether the attribute filter holds value 1 for this attribute.
            if (!ProductListing.AttributFilterContains(idAttrib, 1))
                return null;
            return html;
        }

        protected string ReturnIfFilterWishlistEnable(string html)
        {
            // Shows the given HTML only on the favourites listing.
            if (!ProductListing.IsFavorite)
                return null;
            return html;
        }

        #endregion



    }
}
