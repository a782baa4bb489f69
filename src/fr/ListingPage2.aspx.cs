/*
 * Renders a product listing page, which may show a category, a search, brands, a promotion, new
 * products or favourites. Page_Load resolves the ProductListing. A "404" query turns the missing
 * URL's words into a search; otherwise the listing comes from Context.Items or the request path,
 * with a permanent redirect when the path differs from the listing's own URL. Page_Load then adds
 * SEO tags, body classes, the sub-category template and LD+JSON data. Page_PreRender sets the
 * title and calls RenderListing, which pages the products through GetProducts, fills TotalProducts
 * and the index fields that the pagination properties read, and sends a ListingApi object to
 * JavaScript. The _cat and _promotion fields, set during Page_Load, drive ListingTitle,
 * Description and IsSubCategoriesDisplay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Pos;
using Pos.Shared;
using System.Text;
using Oblelor.Models.LdJson;
using Newtonsoft.Json;
using System.Diagnostics;
using Oblelor.Views.ProductListing;
using Oblelor.Modules.Google;
using Oblelor;

namespace WebSite.Fr
{
	public class ListingPage2 : Page
	{
		public const int ImageSizeMini = 50;
		public const int ImageSizeListing = 300;
		/// <summary>
		/// State shared by every member below; it stays null until Page_Load assigns it, and almost
		/// every property dereferences it.
		/// </summary>
		protected ProductListing ProductListing = null;
		/// <summary>
		/// Set in Page_Load from IdCategory, then possibly replaced by the category
		/// BindCategoryTemplate returns, which can be a descendant.
		/// </summary>
		private Pos.Shared.Category _cat = null;
		private Pos.Shared.Promotion _promotion = null;
		/// <summary>
		/// These three stay 0 until GetProducts runs inside RenderListing; ProductIndexStart is
		/// 1-based and ProductIndexEnd is inclusive.
		/// </summary>
		protected int TotalProducts = 0;
		protected int ProductIndexStart = 0;
		protected int ProductIndexEnd = 0;
		protected Literal subCategoryTemplate;
		protected HtmlSelect lstSorting;
		public Oblelor.IDatabase Db { get; } = Oblelor.GlobalDb.DefaultNotNull;
		public Oblelor.ISettings Settings => Db.Settings;

		protected void Page_Load(object sender, EventArgs e)
		{
			Trace.Warn("Start Load");
			// When anonymous browsing is off, visitors with no customer or no login are sent to
			// the login page; Response.Redirect(string) ends the response there.
			if (!Pos.Shared.Settings.Current.CanViewSiteAnonymous)
				if (SessionVariable.CurrentCustomer == null || !SessionVariable.IsLogged)
				{
					Response.AddHeader("X-Oblelor-Redirect", "Anonymous-not-allowed");
					Response.Redirect("Login.aspx");
				}
			if (Request.QueryString["404"] != null)
			{
				// Resolving against the current URL accepts both relative and absolute values in
				// the "404" parameter.
				Uri url = new Uri(Request.Url, Request.QueryString["404"]);

				ProductListing = new ProductListing(Db);
				// Splits the decoded path and query on punctuation into distinct words, then
				// strips URL noise words; e.g. "/fr/product_info.php?products_id=12&name=red-shoe"
				// leaves the words 12, red and shoe as the search query.
				var set = new HashSet<string>(HttpUtility.UrlDecode(url.PathAndQuery).Split(":/.;-_?&= ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
				set.Remove("fr");
				// Finding "en" among the words also switches the listing language.
				if (set.Remove("en"))
					ProductListing.Lang = "en";
				set.Remove("cata");
				set.Remove("product");
				set.Remove("info");
				set.Remove("php");
				set.Remove("manufacturers");
				set.Remove("id");
				set.Remove("action");
				set.Remove("buy");
				set.Remove("now");
				set.Remove("products");
				set.Remove("page");
				set.Remove("sort");
				set.Remove("name");
				set.Remove("add");
				ProductListing.SearchQuery = string.Join(" ", set);
				UserMessage.AddMessage(MsgCategory.ERROR, "La page n'existe plus: " + url, "Page non trouvée :(", null, null);
				// The 404 status is sent while the page still renders search results for the
				// leftover words.
				Response.StatusCode = 404;
			}
			else
			{
				// A store chosen on the order is cleared when store pickup is disabled in
				// settings.
				if (SessionVariable.CurrentOrder.IdStore != 0 && !Settings.PickStoreEnable)
					SessionVariable.CurrentOrder.IdStore = 0;

				// A listing prepared earlier in the same request is reused; otherwise it is parsed
				// from the request path.
				ProductListing = Context.Items["ProductListing"] as ProductListing;
				if (ProductListing == null)
					ProductListing = new ProductListing(HttpContext.Current.Request.Url.AbsolutePath, Db);
				var shouldBeUrl = ProductListing.ToUrl();
				// Redirects only when the path has no "?" and its decoded form differs from the
				// canonical URL ignoring case, so a case-only difference does not redirect; the
				// return skips all later setup.
				if (ProductListing.AbsolutePath != null && !ProductListing.AbsolutePath.Contains("?") && !HttpUtility.UrlDecode(ProductListing.AbsolutePath).Equals(HttpUtility.UrlDecode(shouldBeUrl), StringComparison.CurrentCultureIgnoreCase))
				{
					var message = "Listing url is not the same: " + ProductListing.AbsolutePath + " vs " + shouldBeUrl + ". Lang:" + Translation.Lang;
					Response.AddHeader("X-Oblelor-Redirect", message);
					LogFile.Log("redirect", message);
					Response.RedirectPermanent(shouldBeUrl);
					return;
				}
				
				// URL of the same listing in the other language, read elsewhere through
				// Page.Items.
				this.Page.Items["otherLang"] = ProductListing.ToUrlWithLang(Translation.LangInverted);

				// Combined filters are kept out of search indexing; the try block below also adds
				// a matching robots meta tag.
				if (ProductListing.HasMoreThanOneFilter)
					Response.Headers.Add("x-robots-tag", "noindex, nofollow");

				SessionVariable.LastCategoryVisited = shouldBeUrl;

				// Canonical link is the site base plus the listing's own URL, even when the
				// request path differed only in case.
				HtmlLink shouldBeCanonical = new HtmlLink() { Href = Settings.WebSite + shouldBeUrl };
				shouldBeCanonical.Attributes.Add("rel", "canonical");
				Header.Controls.Add(shouldBeCanonical);

				// The category's SEO description wins when present, otherwise the listing's
				// generated description; it is cut to at most 160 characters.
				var metaDesc = Db.Categories.Get(ProductListing.IdCategory)?.SeoDescription.Text ?? ProductListing.Description();
				if (!String.IsNullOrWhiteSpace(metaDesc))
				{
					if (metaDesc.Length > 160)
						metaDesc = metaDesc.Substring(0, 160);
					HtmlMeta meta = new HtmlMeta() { Name = "description", Content = metaDesc };
					Header.Controls.Add(meta);
				}
			}

			try
			{
				// Builds body classes for the current category and each parent id above 1; e.g.
				// category 42 with parents 1 and 7 gives category-no-42, category-no-7 and
				// page-listing.
				HashSet<string> cssClass = new HashSet<string>();
				if (ProductListing.IdCategory != 0)
				{
					_cat = Db.Categories.Get(ProductListing.IdCategory);
					cssClass.Add("category-no-" + ProductListing.IdCategory.ToString());
					if (_cat != null)
						cssClass.UnionWith(_cat.IdCategoryParents.Where(id => id > 1).Select(id => "category-no-" + id.ToString()));
				}
				cssClass.Add("page-listing");
				ClientScript.SetBodyClass(String.Join(" ", cssClass));

				//display filter by promotion if any
				if (ProductListing.IdPromotion != 0)
				{
					Trace.Warn("Get Promo " + ProductListing.IdPromotion);
					// _promotion is later read by ListingTitle and Description.
					_promotion = DatabaseInterface.GetPromotion(ProductListing.IdPromotion);
				}

				if (ProductListing.HasMoreThanOneFilter)
				{
					HtmlMeta meta = new HtmlMeta() { Name = "robots", Content = "noindex,nofollow" };
					Header.Controls.Add(meta);
				}

				// The query is JSON-serialized before being placed in the pixel script.
				if (ProductListing.SearchQuery != null && !String.IsNullOrWhiteSpace(Settings.FacebookPixel))
					ClientScript.RegisterStartupScript(GetType(), "fbpixelsearch", "fbq('track', 'Search', { content_name: " + Pos.Shared.Util.SerializedJson(ProductListing.SearchQuery) + " });", true);

				if (subCategoryTemplate != null)
				{
					Trace.Warn("subCategoryTemplate");
					subCategoryTemplate.EnableViewState = false;

					// An unknown or zero category id falls back to the root category.
					Pos.Shared.Category cat = Db.Categories.Get(ProductListing.IdCategory) ?? Db.Categories.GetRoot();
					//display without product ?
					if (!ProductListing.IsSearchQueryDefined && cat.WithoutProduct)
					{
						// Hides the sorting controls because tiles of sub-categories replace the
						// product grid.
						HtmlGenericControl removePadding = new HtmlGenericControl("style");
						removePadding.InnerHtml = ".sorting-controls { display: none}";
						Page.Header.Controls.Add(removePadding);

						// The returned category can be a deeper single child, and it becomes _cat,
						// which changes the title and description.
						_cat = BindCategoryTemplate(cat);
					}
					else
					{
						// Without sub-category mode the raw template text must not render.
						subCategoryTemplate.Visible = false;
					}
				}

				Translation.AddMultipleToPage(this, new[] { "CategoryViewMore", "from", "to", "OutOfStock", "ByCategory", "PromotionUntil", "CategoryNew", "Promotions", "FilterOptions", "InStock" });

				AddStructuredData();


				Trace.Warn("end page load");
			}
			catch (Exception ex)
			{
				// Logs with the listing path, then rethrows so the request still fails.
				ExceptionLog.Log("Error in Listing page " + ProductListing.AbsolutePath, ex);
				throw;
			}
		}

		/// <summary>
		/// Emits an LD+JSON ItemList of at most the first 24 listed products, skipping those with
		/// zero or negative price.
		/// </summary>
		private void AddStructuredData()
		{
			var builder = new StringBuilder("<script type=\"application/ld+json\">");
			var list = new Oblelor.Models.LdJson.ItemList();
			foreach (var p in ProductListing.Products.Take(24))
			{
				if (p.Price > 0)
				{
					var product = new Models.LdJson.Product(p);
					// The context is cleared on each nested product, since the item list wraps
					// them.
					product.context = null;
					list.List.Add(product);
				}
			}

			builder.Append(JsonConvert.SerializeObject(list, Pos.Shared.Util.JsonSettings));
			builder.Append("</script>");

			ScriptManager.RegisterClientScriptBlock(Page, list.GetType(), "StructuredDataListProduct", builder.ToString(), false);
		}

		/// <summary>
		/// Runs from Page_PreRender; GetProducts must run first because the paging fields below
		/// read the values it sets.
		/// </summary>
		private void RenderListing()
		{
			var products = GetProducts();

			if (lstSorting != null)
			{
				foreach (ListItem item in lstSorting.Items)
				{
					// Each option value must parse as a ProductListSorting name; Enum.Parse throws
					// otherwise, and Page_PreRender's catch logs it.
					Pos.Shared.ProductListSorting sorting = (Pos.Shared.ProductListSorting)Enum.Parse(typeof(Pos.Shared.ProductListSorting), item.Value);
					if (sorting == ProductListing.Sorting)
					{
						lstSorting.SelectedIndex = lstSorting.Items.IndexOf(item);
						// The current sort is selected and gets no data-url; every other option
						// gets the URL of the listing with that sort.
						continue;
					}

					item.Attributes["data-url"] = ProductListing.ToUrlWithSorting(sorting);
				}
			}

			WebSite.Models.ListingApi listing = new WebSite.Models.ListingApi();
			listing.Title = ListingTitle;
			listing.Breadcrumb = ProductListing.GetBreadcumbLinks(false);
			var order = SessionVariable.CurrentOrder;
			var lang = Translation.Lang;
			if (products != null)
			{
				// Products stay unset when GetProducts returns null in sub-category mode.
				listing.Products = products.Select(p => new WebSite.Models.ProductApi(p, lang, order, true)).ToList();
			}

			var paging = listing.Paging = new WebSite.Models.PagingApi();
			paging.ProductIndexStart = this.ProductIndexStart;
			paging.ProductIndexLast = this.ProductIndexEnd;
			paging.ProductIndexTotal = TotalProducts;
			// PageIndex is 1-based, so the view-all page (-1) gives 0; PageTotal rounds up, e.g.
			// 50 products at 24 per page gives 3.
			paging.PageIndex = ProductListing.Page + 1;
			paging.PageTotal = (int)Math.Ceiling((double)TotalProducts / MaxNbOfProductPerPage);

			var cat = Db.Categories.Get(ProductListing.IdCategory);
			if (cat != null && cat.Id != Oblelor.Database.DatabaseCategory.IdRoot)
				listing.UrlCategoryImage = Pos.Shared.Product.GetUrlPicture(cat.ImageId, cat.Title, 0);

			// A brand image is shown only when exactly one brand is filtered; a promotion image
			// below overwrites the same field.
			if (ProductListing.IdBrands != null && ProductListing.IdBrands.Count == 1)
			{
				var brand = Db.Categories.Get(ProductListing.IdBrands.First());
				if (brand != null && brand.ImageId != 0)
					listing.UrlBrandImg = Pos.Shared.Product.GetUrlPicture(brand.ImageId, brand.Title, 1000);
			}

			if (ProductListing.IdPromotion != 0)
			{
				var promo = Pos.Shared.Promotion.Cache(ProductListing.IdPromotion);
				if (promo != null && promo.IdImage != 0)
					listing.UrlBrandImg = Pos.Shared.Product.GetUrlPicture(promo.IdImage, promo.Description, -1);
			}

			var sw = new Stopwatch();
			sw.Start();

			listing.FilterByAttribs = new FilterByAttributeController(ProductListing).Compute();

			Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_listing", listing);

			// The name falls back to ListingTitle when the category id is unknown.
			var breadcrumb = new WebSite.Models.LdJson.Breadcrumb(listing.Breadcrumb, Request.Url, ProductListing.AbsolutePath, Db.Categories.Get(ProductListing.IdCategory)?.Title ?? ListingTitle);
			var text = breadcrumb.GetJavascript();
			if (text != null)
				ScriptManager.RegisterClientScriptBlock(this.Page, text.GetType(), "scriptBreadcrumbLdJson", text, false);

			var promotions = GetPromotions();
			if (promotions != null)
				Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_promotions", promotions.OrderByDescending(p => p.Id).Select(p => new WebSite.Models.PromotionData(p)));

			sw.Restart();
			ProductListing.CheckFilterByPrice(this);
		}

		/// <summary>
		/// Concatenates the brand and attribute filter HTML, both rendered with an empty format
		/// string.
		/// </summary>
		protected string FiltersActive
		{
			get
			{
				string format = "";

				StringBuilder builder = new StringBuilder();
				Stopwatch sw = new Stopwatch();
				sw.Start();

				builder.Append(ProductListing.RenderFilterByBrand(format));

				sw.Restart();
				builder.Append(ProductListing.RenderFilterByAttribute(Page, format, false));

				return builder.ToString();
			}
		}

		/// <summary>
		/// Returns the slice of sorted products for the current page, or null in sub-category mode,
		/// where the totals keep their previous values.
		/// </summary>
		private List<Pos.Shared.Product> GetProducts()
		{
			if (IsSubCategoriesDisplay)
				return null;

			List<Pos.Shared.Product> result = new List<Pos.Shared.Product>();
			List<Pos.Shared.Product> products = ProductListing.GetProductSorted();

			//Display less if new
			if (ProductListing.IsNew && Settings.NewProductCountMaxListing > 0 && products.Count > Settings.NewProductCountMaxListing)
				products.RemoveRange(Settings.NewProductCountMaxListing, products.Count - Settings.NewProductCountMaxListing);

			// Example: 60 products, 24 per page, Page 2 gives startIndex 48, ProductIndexStart 49
			// and ProductIndexEnd 60, and the loop adds 12 products; Page -1 starts at 0 with a
			// limit of 1000.
			TotalProducts = products.Count;
			int maxPerPage = MaxNbOfProductPerPage;
			int startIndex = ProductListing.Page == -1 ? 0 : ProductListing.Page * maxPerPage;

			ProductIndexStart = startIndex + 1;
			ProductIndexEnd = Math.Min(startIndex + maxPerPage, TotalProducts);
			// With no products both indices are forced to 0 rather than showing 1 to 0.
			if (TotalProducts == 0) ProductIndexStart = ProductIndexEnd = 0;
			for (int n = 0; n < maxPerPage; ++n)
			{
				if (TotalProducts <= startIndex + n) break;
				result.Add(products[startIndex + n]);
			}


			return result;
		}

		/// <summary>
		/// True only once Page_Load has set _cat, with no search, a WithoutProduct category and the
		/// template control present.
		/// </summary>
		private bool IsSubCategoriesDisplay => !ProductListing.IsSearchQueryDefined && _cat != null && _cat.WithoutProduct && subCategoryTemplate != null;

		/// <summary>
		/// Sets the title, then renders the listing data; any exception from RenderListing or
		/// AddGoogleEvents is logged and swallowed, so the page still renders.
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			var title = ListingTitle;
			Page.Items["title"] = title;
			Page.Title = title;
			Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "__title", title);

			//add to page ( to render translation on RenderAjax
			Translation.AddToPage(this, "PreOrder");
			Translation.AddToPage(this, "SpecialOrder");
			Translation.AddToPage(this, "NewProduct");

			if (ProductListing.IdCategory != 0)
			{
				//For google SEO
				var category = Db.Categories.Get(ProductListing.IdCategory);
				// A category SEO title replaces only Page.Title; Page.Items["title"] and __title
				// keep ListingTitle.
				if (!String.IsNullOrWhiteSpace(category?.SeoTitle.Text))
				{
					Page.Title = category.SeoTitle.Text;
					Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "__seoTitle", true);
				}
			}

			try
			{
				Stopwatch sw = new Stopwatch();
				sw.Start();

				RenderListing();

				AddGoogleEvents(Pos.Shared.Settings.Current);
			} catch (Exception ex)
			{
				ExceptionLog.Log("error in render listing for " + ProductListing.AbsolutePath, ex);
				// We don't want to fail on this.
			}
		}

		/// <summary>
		/// Uses the full ProductListing.Products rather than the current page slice; a search adds
		/// a second gtag event with the JSON-serialized term.
		/// </summary>
		private void AddGoogleEvents(Pos.Shared.Settings settings)
		{
			if (settings.IsGoogleConfigured && !IsSubCategoriesDisplay)
			{
				var googleProducts = GoogleProductList.GetGoogleProducts(ProductListing.Products, Db.Categories, SessionVariable.CurrentOrder, settings.LangDefault);
				Pos.Shared.UtilWeb.RegisterJavascriptVariable(this.Page, "_GoogleProducts", googleProducts);
				ClientScript.RegisterStartupScript(typeof(HomePage), "AddGoogleEventsview_item_list", "gtag(\"event\", \"view_item_list\", {\"items\" : _GoogleProducts});", true);

				if (ProductListing.IsSearchQueryDefined)
					ClientScript.RegisterStartupScript(typeof(HomePage), "AddGoogleEventssearch_term", "gtag(\"event\", \"search\", { search_term:" + Pos.Shared.Util.SerializedJson(ProductListing.SearchQuery) + "});", true);
			}
		}

		/// <summary>
		/// Fills the template once per child category that holds at least one listed product;
		/// format arguments are title, sub-category description, URL, image URL and an optional
		/// rel=nofollow.
		/// </summary>
		private Pos.Shared.Category BindCategoryTemplate(Pos.Shared.Category category)
		{
			if (subCategoryTemplate == null)
				return null;

			string templateLine = subCategoryTemplate.Text;

			System.Text.StringBuilder htmlSubCateg = new System.Text.StringBuilder();
			var listSubCategory = category.GetChildren(false).Where(subCategory => ProductListing.Products.Any(p => p.IdCategoriesComplete.Contains(subCategory.Id))).ToList();

			//Try to display subclass of subclass in this template
			if (listSubCategory.Count == 1 && category.WithoutProduct)
				return BindCategoryTemplate(listSubCategory.First());

			// A child reached through recursion that is not WithoutProduct and has exactly one
			// qualifying child appends nothing, so the template text becomes empty.
			if (category.WithoutProduct || listSubCategory.Count != 1)
			{
				foreach (Pos.Shared.Category subCategory in listSubCategory)
				{
					if (ProductListing.Products.Any(p => p.IdCategoriesComplete.Contains(subCategory.Id)))
					{
						bool nofollow;
						var url = ProductListing.ToUrlWithCategory(subCategory.Id, out nofollow);
						htmlSubCateg.AppendFormat(templateLine,
							subCategory.Title,
							subCategory.DescriptionSubCat,
							url,
							subCategory.GetImageUrl(ProductListing.Products.Where(p => p.IdCategoriesComplete.Contains(subCategory.Id))),
							nofollow ? "rel=nofollow" : null
							);
					}
				}
			}

			subCategoryTemplate.Text = htmlSubCateg.ToString();

			return category;
		}

		/// <summary>
		/// Page -1 means view all, which is capped at 1000 products instead of the configured page
		/// size.
		/// </summary>
		public int MaxNbOfProductPerPage
		{
			get
			{
				if (ProductListing.Page != -1)
					return Settings.NbProductsPerPage;
				return 1000;//infinite nb products per page ?
			}
		}


		/// <summary>
		/// Used by both RenderListing and PromotionItems, and each call repeats the lookup.
		/// </summary>
		IEnumerable<Pos.Shared.Promotion> GetPromotions()
		{
			//only one promo per page
			if (ProductListing.HasMoreThanOneFilter)
				return null;


			if (ProductListing.IsDiscount || ProductListing.IsLiquidation || ProductListing.IsPromos)
			{
				//display a titled Promotion : title and pdf link
				if (ProductListing.IdPromotion != 0)
				{
					var p = DatabaseInterface.GetPromotion(ProductListing.IdPromotion);
					if (p != null)
					{
						// An expired discount promotion still returns, together with an info
						// message naming its end date.
						if (p.IsDiscount && p.IsExpired())
							UserMessage.AddMessage(MsgCategory.INFO, Translation.GetText("PromotionRebate") + " " + Translation.GetText("PromotionUntil", Translation.Format.ToEnd) + " " + p.InfoValidTo.ToLongDateString(), null, null);

						return new[] { p };
					}
				}
				else
				{
					var promos = new List<Pos.Shared.Promotion>();
					var promotions = from p in Pos.Shared.Promotion.FindAll()
									 where p.IsVisibleOnline(SessionVariable.CurrentOrder)
									 select p;
					foreach (var p in promotions)
					{
						// Because && binds before ||, a liquidation promotion fits liquidation or
						// promos listings, and a discount or permanent promotion fits discount or
						// promos listings.
						if (p.IsLiquidation && (ProductListing.IsLiquidation || ProductListing.IsPromos) || ((p.IsDiscount || p.IsPermanent) && (ProductListing.IsDiscount || ProductListing.IsPromos)))
						{
							promos.Add(p);
						}
					}

					if (promos.Count == 0)
						return null;

					return promos;
				}
			}

			return null;
		}

		/// <summary>
		/// Concatenated HTML of the same promotions GetPromotions returns, or null when there are
		/// none.
		/// </summary>
		public string PromotionItems
		{
			get
			{
				var promotions = GetPromotions();
				if (promotions != null)
				{
					var builder = new StringBuilder();
					foreach (var p in promotions)
					{
						builder.Append(p.ToHtml());
					}
					return builder.ToString();
				}

				return null;
			}
		}

		/// <summary>
		/// Outputs nothing unless there is more than one page; the view-all listing (Page -1, 1000
		/// per page) shows links only past 1000 products, with Next pointing to the first page.
		/// </summary>
		protected string RenderPagination
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				var maxPerpage = MaxNbOfProductPerPage;
				if (this.TotalProducts > maxPerpage)
				{
					var nbPage = (int)Math.Ceiling((double)TotalProducts / maxPerpage);
					builder.Append("<ul class=pagination>");
					if (ProductListing.Page > 0)
					{
						builder.AppendFormat("<li class=\"page-item\"><a class='page-link pagination-previous' rel=prev href=\"{0}\">{1}</a></li>", ProductListing.ToUrlAtPage(ProductListing.Page - 1), Translation.GetText("CategoryPagePrevious"));
					}

					for (int x = 0; x < nbPage; x++)
					{
						// Shows the first page, the last page and pages within 4 of the current
						// one; e.g. 20 pages with current index 10 lists 1, 7 to 15 and 20.
						if (x == 0 || x == nbPage - 1 || (x >= ProductListing.Page - 4 && x <= ProductListing.Page + 4))
						{
							if (x == ProductListing.Page)
							{
								builder.AppendFormat("<li class=\"page-item pagination-active disabled\"><span class='page-link'>{0}</span></li>", x + 1);
							}
							else
							{
								builder.AppendFormat("<li class=\"page-item\"><a class='page-link' href=\"{1}\">{0}</a></li>", x + 1, ProductListing.ToUrlAtPage(x));
							}
						}
					}

					// Page -1 builds the view-all URL.
					builder.AppendFormat("<li class=\"page-item\"><a class='page-link pagination-view-all' href=\"{0}\">{1}</a></li>", ProductListing.ToUrlAtPage(-1), Translation.GetText("FilterAll"));

					if (ProductListing.Page < nbPage - 1)
					{
						builder.AppendFormat("<li class=\"page-item\"><a class='page-link pagination-next' rel=next href=\"{0}\">{1}</a></li>", ProductListing.ToUrlAtPage(ProductListing.Page + 1), Translation.GetText("CategoryPageNext"));
					}
					builder.AppendLine("</ul>");
				}
				return builder.ToString();
			}
		}

		/// <summary>
		/// Compact "page X de Y" form with arrow links, using the same page count as
		/// RenderPagination.
		/// </summary>
		protected string RenderPaginationXofY
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				var maxPerpage = MaxNbOfProductPerPage;
				if (this.TotalProducts > maxPerpage)
				{
					var nbPage = (int)Math.Ceiling((double)TotalProducts / maxPerpage);
					if (ProductListing.Page > 0)
					{
						builder.AppendFormat("<a class=\"arrowBefore\" href=\"{0}\"><img src=\"/img/flecheGauche.png\" alt=\"{1}\"></a>", ProductListing.ToUrlAtPage(ProductListing.Page - 1), Translation.GetText("CategoryPagePrevious"));
					}

					builder.AppendFormat("<p>page <span class=\"pagePresente\">{0}</span> de <span class=\"totalPage\">{1}</span></p>", ProductListing.Page + 1, nbPage);

					if (ProductListing.Page < nbPage - 1)
					{
						builder.AppendFormat("<a class=\"arrowAfter\" href=\"{0}\"><img src=\"/img/flecheDroite.png\" alt=\"{1}\"></a>", ProductListing.ToUrlAtPage(ProductListing.Page + 1), Translation.GetText("CategoryPageNext"));
					}
				}
				return builder.ToString();
			}
		}

		/// <summary>
		/// The first matching case wins: new, promos or discount, liquidation, favourites,
		/// promotion, brands, search, category, then a generic shop title.
		/// </summary>
		protected string ListingTitle
		{
			get
			{
				if (ProductListing.IsNew)
					return Translation.GetText("CategoryNew");

				if (ProductListing.IsPromos || ProductListing.IsDiscount)
					return Translation.GetText("GlobalPromotion");

				if (ProductListing.IsLiquidation)
					return Translation.GetText("PromotionLiquidation");

				if (ProductListing.IsFavorite)
					return Translation.GetText("StarProduct");

				if (_promotion != null)
					return _promotion.DescriptionShort;

				if (ProductListing.IdBrands != null)
				{
					string titleBrand;
					lock (ProductListing)
					{
						// Brand titles are joined and trimmed to 100 characters; an unknown brand
						// id yields an empty entry.
						titleBrand = Translation.GetText("GlobalProducts") + "  " + Util.StringTrimMaxLength(string.Join(", ", ProductListing.IdBrands.Select(id => Db.Categories.Get(id)?.Title)), 100);
					}
					return titleBrand;
				}

				if (ProductListing.IsSearchQueryDefined)
					return Translation.GetText("SearchResult") + " : " + ProductListing.SearchQuery;

				// Ids 0 and 1 fall through to the generic title.
				if (_cat != null && _cat.Id > 1)
				{
					return _cat.GetTitleFull();
				}

				return Translation.GetText("OnlineShop");
			}
		}

		/// <summary>
		/// Looks at the category first, then the promotion, then the first brand that has a
		/// non-null description.
		/// </summary>
		protected string Description
		{
			get
			{
				if (_cat != null)
					return _cat.Description;

				if (_promotion != null)
					return _promotion.Description;

				if (ProductListing?.IdBrands != null)
				{
					foreach (var idBrand in ProductListing.IdBrands)//take the first
					{
						var desc = Db.Categories.Get(idBrand)?.Description;
						if (desc != null)
							return desc;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Menu de gauche avec toutes les categories
		/// </summary>
		protected string RenderMenuForSubCategory => ProductListing.RenderFilterByCategory();

		protected string RenderCategoryMenu
		{
			get
			{
				StringBuilder stringMenuTree = new StringBuilder();
				// Without a current category the menu highlights category id 1.
				MP.AddCategoriesToMenu(stringMenuTree, 0, Db.Categories.GetRoot(), Db.Categories.Get(_cat?.Id ?? 1));
				return stringMenuTree.ToString();
			}
		}

		protected string RenderFilterByBrand => ProductListing.RenderFilterByBrand();

		protected string RenderFilterByPrice => ProductListing.RenderFilterByPrice();

		protected string RenderFilterByAttribute => ProductListing.RenderFilterByAttribute(Page);

		/// <summary>
		/// Menu pour sous categories de cette categorie et sous-sous categories
		/// </summary>
		protected string RenderMenuForSubCategoryOfCurrent
		{
			// Returns null for an unknown or root category, and also when AddCategoriesToMenu adds
			// no entries.
			get
			{
				var cat = Db.Categories.Get(ProductListing.IdCategory);
				if (cat == null || cat.Id == Oblelor.Database.DatabaseCategory.IdRoot)
					return null;

				StringBuilder builder = new StringBuilder();
				if (cat.Id > 1)
				{
					builder.AppendFormat("<a href=\"{1}\" class=menuLeftHeader>{0}</a>", HttpUtility.HtmlEncode(cat.Title), cat.GetUrl());
				}
				builder.AppendFormat("<div class=menuLeftSection>", 0);

				int numberDisplayed = MP.AddCategoriesToMenu(builder, 0, cat, cat, ProductListing);
				if (numberDisplayed == 0)
					return null;

				builder.Append("</div>");

				return builder.ToString();
			}
		}

		/// <summary>
		/// Traces the current URL before the remove-filter links are rendered.
		/// </summary>
		protected string RenderRemoveFilters
		{
			get
			{
				Context.Trace.Warn("before RenderRemoveFilters: " + ProductListing.ToUrl());
				return ProductListing.RenderRemoveFilters();
			}
		}

	}
}
