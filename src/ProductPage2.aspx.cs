/*
 * Renders a product detail page and hands most of its data to client script as registered
 * JavaScript variables. Page_Load finds the product from the query id, the route Id or the route
 * ProductKey. It redirects to the canonical URL or, when nothing is found, sets a 404 status and
 * sends the visitor to search. It then sets the title, the canonical link, the share buttons and
 * the gift-card, tracking and video variables. Page_PreRender runs after Load and needs the
 * _product and _promo it set; it adds meta tags, template text, the variant matrix built through
 * the attribute collections, and suggestions. The markup reads the remaining properties, which
 * format availability, descriptions and share links as HTML.
 */
using Oblelor;
using Oblelor.Modules.Probance;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WebSite.Models;

namespace WebSite
{
	/// <summary>
	/// One instance serves one request, so the instance fields below hold that request's product
	/// and the attribute sets gathered while building the matrix.
	/// </summary>
	public class ProductPage2 : PublicPage
	{
		/// <summary>
		/// Set in Page_Load and read by nearly every later member; PreRender and the markup
		/// properties expect it to be non-null.
		/// </summary>
		private Product _product;
		/// <summary>
		/// The single promotion taken from the order's best promotion for this product; Price and
		/// the promotion template literals read it.
		/// </summary>
		private Promotion _promo;
	
		/// <summary>
		/// Static, so it is shared by every request; AddProbanceTracking builds it from the current
		/// settings on first use and reuses it afterwards.
		/// </summary>
		private static ProbanceSettings _probanceSettings;
		/// <summary>
		/// Controls bound from the markup. The code checks each one for null before use, so a page
		/// layout can leave any of them out.
		/// </summary>
		protected HtmlGenericControl divAmount;
		protected HtmlGenericControl sharePInterest;
		protected HtmlGenericControl shareFaceBook;
		protected System.Web.UI.WebControls.Label lblOutOfStock;
		protected System.Web.UI.WebControls.Literal templatePromotionLiquidation;
		protected System.Web.UI.WebControls.Literal templatePromotion;
		protected System.Web.UI.WebControls.Literal templatePromotionSolde;
		protected System.Web.UI.WebControls.Literal templatePreOrder;
		protected System.Web.UI.WebControls.Literal templatePreOrder2;
		protected System.Web.UI.WebControls.Literal templateNew;
		protected System.Web.UI.WebControls.Literal templateSmallImages;

		/// <summary>
		/// True unless the query string has a noredirect key with a value (e.g. ?noredirect=1);
		/// both the Load and PreRender canonical redirects are skipped then.
		/// </summary>
		private bool RedirectToCanonicalUrl
		{
			get
			{
				return Request.QueryString["noredirect"]== null;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// A legacy numeric id in the query string is resolved first; a valid non-zero id that
			// matches a product ends the request with a permanent (301) redirect to that product's
			// own URL.
			string id = Request.QueryString["id"];
			ScriptManagerExtentions.SetBodyClass(ClientScript, "product-page");
			int idInt;
			if (int.TryParse(id, out idInt) && idInt != 0)
			{
				_product = Product.Cache(idInt);
				if (_product != null && RedirectToCanonicalUrl)
				{
					// The custom header records both the requested URL and the target, so a
					// redirect can be traced from the response alone.
					Response.AddHeader("X-Oblelor-Redirect", $"Canonical url :{Request.Url} to {_product.GetUrl()}");
					System.Web.HttpContext.Current.Response.RedirectPermanent(_product.GetUrl());
					return;                    
				}                
			}
			
			// Route values take over next: a non-zero Id loads that product directly, otherwise a
			// ProductKey is looked up as a group of products.
			int productId = Util.ToInt(RouteData.Values["Id"]);
			var productKey = (string)RouteData.Values["ProductKey"];
			if (productId != 0)
			{
				_product = Product.Cache(productId);
			}
			else if (!string.IsNullOrWhiteSpace(productKey))
			{
				// Every product of the group is added to a SearchResult. When it reports multiple
				// products, its Pro becomes the page product. A single match is redirected to that
				// product's URL.
				SearchResult searchResult = new SearchResult(null, 0);
				IList<Product> products = DatabaseInterface.GetGroupOfFromUri(productKey);
				if (products != null)
				{
					foreach (var product in products)
					{
						searchResult.AddProduct(product);
					}
					if (searchResult.HasMultipleProducts)
					{
						_product = searchResult.Pro;
					}
					else if (products.Count == 1)
					{
						Response.Redirect(products.First().GetUrl());
					}

				}
			}

			// Fallback for requests whose route gave nothing: the query id is parsed again, this
			// time through Util.StrToInt.
			if (_product == null)
			{
				productId = Util.StrToInt(Request.QueryString["id"]);
				_product = Product.Cache(productId);
			}

			if (_product == null)
			{
				// No product found: the search text is the route description joined with the
				// product key, with hyphens turned into spaces. The visitor gets a warning message
				// and a redirect to the search page, and the status is 404.
				var name = RouteData.Values["Desc"] as string;

				Response.StatusCode = 404;
				string tosearch = string.Join(" ", name) + productKey?.Replace("-", " ");
				UserMessage.AddMessage(MsgCategory.WARNING, tosearch, "Produit non existant: "+name);                
				Response.Redirect("/" + Translation.Lang + "/Search.aspx?q=" + HttpUtility.UrlEncode(tosearch));
				_product = new Product();
				return;
			}
			// Adds one body class per category of the product, e.g. categories 12 and 40 give
			// "cat-12" and "cat-40", so styles can target a category.
			ScriptManagerExtentions.SetBodyClass(ClientScript, _product.IdCategoriesComplete.Select(idCat => $"cat-{idCat}").ToArray());

			// The promotion is chosen against the visitor's current order, so the same product can
			// show a different promotion to different sessions.
			var promo = SessionVariable.CurrentOrder.GetBestPromotion(_product);
			_promo = promo.SinglePromo;
			// SEO title first; an empty one falls back to the web title.
			Page.Title = _product.SeoTitle.ToString();
			if (string.IsNullOrWhiteSpace(Page.Title))
			{
				Page.Title = _product.TitleWeb;
			}
			// The canonical link uses the full absolute URL of the product's own path, whatever
			// URL was requested.
			var link = new System.Web.UI.HtmlControls.HtmlLink()
			{
				Href = Settings.Current.GetFullUrl(_product.GetUrl())
			};
			link.Attributes.Add("rel", "canonical");
			Header.Controls.Add(link);
		
			if (sharePInterest != null)
			{
				// The Pinterest button links to PinterestUrl and loads its script only when the
				// layout has the container.
				ClientScript.RegisterClientScriptInclude("PInterest", "//assets.pinterest.com/js/pinit.js");
				sharePInterest.InnerHtml = "<a data-pin-config=\"none\" href=\"" + PinterestUrl + "\" data-pin-do=\"buttonPin\" ><img src=\"//assets.pinterest.com/images/pidgets/pin_it_button.png\" /></a>";
				sharePInterest.ClientIDMode = ClientIDMode.Static;
			}

			if (shareFaceBook != null)
			{
				// The Facebook SDK locale follows the page language: French pages load fr_FR,
				// every other language loads en_US.
				if (Translation.IsFrench)
				{
					ClientScript.RegisterClientScriptInclude("facebook", "//connect.facebook.net/fr_FR/all.js#xfbml=1");
				}
				else
				{
					ClientScript.RegisterClientScriptInclude("facebook", "//connect.facebook.net/en_US/all.js#xfbml=1");
				}
				shareFaceBook.InnerHtml = "<div id=\"fb-root\"></div><div style=\"z-index: 100\" class=\"fb-like\" data-send=\"false\" data-layout=\"button_count\" data-width=\"450\" data-show-faces=\"true\"></div>";
				shareFaceBook.ClientIDMode = ClientIDMode.Static;
			}

			CheckGiftCard();
			// Stores the product's URL in the other language in Page.Items so later code in the
			// same request can link to it.
			Page.Items["otherLang"] = _product.GetUrl(Translation.LangInverted);
			AddProbanceTracking();
			AddVideoToJavascriptVariable();
		}

		/// <summary>
		/// For gift cards only: shows the amount block and exposes three specification ids as the
		/// array _giftCardSpecifications, in the order From, To, Message, read from database
		/// settings.
		/// </summary>
		private void CheckGiftCard()
		{
			if (_product.IsGiftCard)
			{
				if (divAmount != null)
				{
					divAmount.Visible = true; // activate div
				}
				List<int> specifs = new List<int>();
				specifs.Add(Db.Settings.GetAsInt("GiftIdSpecificationFrom"));
				specifs.Add(Db.Settings.GetAsInt("GiftIdSpecificationTo"));
				specifs.Add(Db.Settings.GetAsInt("GiftIdSpecificationMessage"));
				UtilWeb.RegisterJavascriptVariable(this, "_giftCardSpecifications", specifs);
			}
		}

		/// <summary>
		/// The video HTML from Videos is registered as _videos only when non-blank, so pages
		/// without videos get no variable.
		/// </summary>
		private void AddVideoToJavascriptVariable()
		{
			string videos = Videos;
			if (!string.IsNullOrWhiteSpace(videos))
			{
				UtilWeb.RegisterJavascriptVariable(Page, "_videos", videos);
			}
		}

		/// <summary>
		/// When tracking is enabled, the product is converted to the tracking product and article
		/// ids, which are registered together as _trackingProduct.
		/// </summary>
		private void AddProbanceTracking()
		{
			if (_probanceSettings == null)
			{
				_probanceSettings = new ProbanceSettings(Settings.Current);
			}
			if (_probanceSettings.Enable)
			{
				var probanceResult = ProbanceProduitArticle.Convert(Db, _product);
				string idProduit = probanceResult.ProductId;
				string idArticle = probanceResult.ArticleId;
				UtilWeb.RegisterJavascriptVariable(this, "_trackingProduct", new { IdProduit = idProduit, IdArticle = idArticle });
			}
		}

		/// <summary>
		/// Registers the translated texts the client script needs. The event sold-out text and the
		/// pre-sale text are added only when the ProductApi marks the product as an event or a
		/// pre-order.
		/// </summary>
		private void AddCustomTexts(ProductApi pro)
		{
			Translation.AddToPage(this, "TextField1");
			Translation.AddToPage(this, "TextField2");
			Translation.AddToPage(this, "TextField3");
			Translation.AddToPage(this, "OutOfStockNotificationTitle");
			Translation.AddToPage(this, "OutOfStockNotificationMsg");
			Translation.AddToPage(this, "NotifyMe");
			Translation.AddToPage(this, "DoNotNotifyMe");
			Translation.AddToPage(this, "AddToCart");
			Translation.AddToPage(this, "ProductAvailability");
			Translation.AddMultipleToPage(this, new [] { "from", "to", "PromotionUntil", "CannotBeShipped", "Included", "Amount",
				"PromotionOnlineOnly", "PromotionInStoreOnly", "AvailableFrom", "WishlistAdd", "WishlistRemove", "GlobalProductCode", "GlobalBarcode" });

			if (pro.IsEvent)
			{
				Translation.AddToPage(this, "EventSoldOut");
			}
			if (pro.IsPreOrder)
			{
				Translation.AddToPage(this, "PreSaleWeb");
			}
		}

		private void Page_PreRender(object sender, EventArgs e)
		{
			//verify url is canonical or redirect to a more preferable one
			var preferable = new Uri(Request.Url, _product.GetUrl(Translation.Lang));
			string preferablePath = preferable.AbsolutePath;
			if (RedirectToCanonicalUrl && !UtilUrl.Equals(preferablePath, (string)RouteData.Values["Raw"]))
			{
				Response.AddHeader("X-Oblelor-Redirect", "Canonical url is :" + preferablePath);
				Response.RedirectPermanent(preferablePath);
			}         
			// A store saved on the order that is no longer among the active online stores is reset
			// to 0, so prices and stock are not computed for a closed store.
			InternetOrder order = SessionVariable.CurrentOrder;
			if (order.IdStore != 0 && DatabaseInterface.ActiveStoresOnline.All(s => s.Id != order.IdStore))
			{
				order.SetStore(0, CookieManagement);
			}
			// The ProductApi is the main client payload (_productData).
			var pro = new ProductApi(_product, Translation.Lang, order, true, null);
			// With no current promotion, the first future promotion that affects the product and
			// is visible online is attached. Its price is the product price minus its rebate, e.g.
			// 50 minus a 10 rebate shows 40.
			if (pro.Promo == null)
			{
				var promo = Promotion.FindAll().FirstOrDefault(p => p.IsFuture() && p.IsAffecting(_product) && p.IsVisibleOnline(order));
				if (promo != null)
				{
					pro.Promo = new ProductPromotion(promo);
					pro.Promo.Price = _product.Price - promo.RebateAmount(_product);
				}
			}
			UtilWeb.RegisterJavascriptVariable(this, "_productData", pro);
			// Reads the ProductListing stored in Context.Items under this key and points it at
			// this page's path and default category, so its breadcrumb links lead to the product's
			// category.
			var productListing = (Context.Items["ProductListing"] as ProductListing);
			productListing.AbsolutePath = Request.Url.AbsolutePath;
			productListing.IdCategory = _product.IdCategoryDefault;
			
			var listing = new ListingApi();
			listing.Breadcrumb = productListing.GetBreadcumbLinks(true);
			UtilWeb.RegisterJavascriptVariable(this, "_listing", listing);
			// The same breadcrumb is also emitted as LD+JSON script when GetJavascript returns
			// one.
			var breadJson = new global::WebSite.Models.LdJson.Breadcrumb(listing.Breadcrumb, Request.Url, preferablePath, pro.Title);
			var breadcrumbScript = breadJson.GetJavascript();
			if(breadcrumbScript != null)
				ScriptManager.RegisterClientScriptBlock(Page, breadcrumbScript.GetType(), "scriptBreadcrumbLdJson", breadcrumbScript, false);

			// A single product that cannot be added to the cart gets a warning instead of
			// structured data: no picture while in stock, or a normal product that cannot be
			// reordered. Combined products and orderable ones get the JSON-LD product block.
			if(!_product.IsCombine && !_product.CanBeAddedToCart(order))
			{
				if (!_product.HasPicture && _product.IsInStock())
				{
					UserMessage.AddMessage(MsgCategory.WARNING, "Ce produit ne peut pas être commandé", "Produit sans photo");
				}
				else if (!_product.CanBeReorder && _product.Type == ProductType.NORMAL)
				{
					UserMessage.AddMessage(MsgCategory.WARNING, "Ce produit ne peut pas être commandé", "Produit retiré de la vente");
				}
			}
			else
			{
				AddJsonLdStructuredData();
			}

			if (!string.IsNullOrWhiteSpace(_product.Keywords))
			{
				Page.MetaKeywords = _product.Keywords;
			}

			// With no SEO description, the product description is stripped of HTML and trimmed to
			// at most 160 characters for the meta description.
			string description = _product.SeoDescription.ToString();
			if (string.IsNullOrWhiteSpace(description))
			{
				description = UtilWeb.StripHTML(_product.Description, true);
				description = Util.StringTrimMaxLength(description, 160);
			}
			HtmlMeta metaDesc = new HtmlMeta()
			{
				Name = "description",
				Content = description
			};
			Header.Controls.Add(metaDesc);

			// The literal's text is a format template: {0} takes a picture id and {1} the
			// HTML-encoded title. The repeated result replaces the text only when there are at
			// least two pictures; with one or none the literal keeps its original text.
			if (templateSmallImages != null)
			{
				templateSmallImages.EnableViewState = false;
				string template = templateSmallImages.Text;
				StringBuilder sb = new StringBuilder();
				int nb = 0;
				foreach (int idPicture in _product.PicturesIncludingCategories)
				{
					sb.AppendFormat(template, idPicture, HttpUtility.HtmlEncode(_product.Title));
					nb++;
				}
				if (nb > 1)
				{
					templateSmallImages.Text = sb.ToString();
				}
			}
			// The og:image tag points at the absolute URL of the 500-size picture, and only when
			// the product has a main picture.
			if (_product.PictureId != 0)
			{
				var url = Settings.Current.GetFullUrl(_product.GetPictureUrl(500));
				var ogImage = new HtmlMeta()
				{
					Content = url
				};
				ogImage.Attributes.Add("property", "og:image");
				Header.Controls.Add(ogImage);

			}

			// An event that can no longer be added to the cart shows the no-place-available text
			// in the out-of-stock label.
			if (_product.Type == ProductType.EVENT && !_product.CanBeAddedToCart(order) && lblOutOfStock != null)
			{
				lblOutOfStock.Text = Translation.GetText("CartEventNoPlaceAvailable");
			}
			// Pre-orders fill {0} of each pre-order template with the availability date. When the
			// second template has no text, an info message with id DateAvailable states the long
			// date instead.
			if (_product.IsPreOrder)
			{
				if (templatePreOrder != null)
				{
					templatePreOrder.Visible = true;
					templatePreOrder.Text = string.Format(templatePreOrder.Text, UtilWeb.DateToString(_product.AvailableAt));
				}
				if (!string.IsNullOrWhiteSpace(templatePreOrder2?.Text))
				{
					templatePreOrder2.Visible = true;
					templatePreOrder2.Text = string.Format(templatePreOrder2.Text, UtilWeb.DateToString(_product.AvailableAt));
				}
				else
				{
					UserMessage.AddMessage(MsgCategory.INFO, string.Format(Translation.GetText("CartReadyOn"), _product.AvailableAt.ToLongDateString())).MsgId= "DateAvailable";
				}
			}
			if (templateNew != null && _product.IsNewProduct())
			{
				templateNew.Visible = true;
				
			}
			// The promotion templates take {0} short description, {1} description and {2} valid-to
			// date. The sale and liquidation variants show only when the promotion is flagged as
			// such, and liquidation fills just {0} and {1}.
			if (_promo != null)
			{
				if (templatePromotion != null)
				{
					templatePromotion.Visible = true;
					templatePromotion.Text = string.Format(templatePromotion.Text, _promo.DescriptionShort,_promo.Description,UtilWeb.DateToString(_promo.InfoValidTo));
				}
				if (templatePromotionSolde != null && _promo.IsDiscount)
				{
					templatePromotionSolde.Visible = true;
					templatePromotionSolde.Text = string.Format(templatePromotionSolde.Text, _promo.DescriptionShort,_promo.Description,UtilWeb.DateToString(_promo.InfoValidTo));
				}
				if (templatePromotionLiquidation != null && _promo.IsLiquidation)
				{
					templatePromotionLiquidation.Visible = true;
					templatePromotionLiquidation.Text = string.Format(templatePromotionLiquidation.Text, _promo.DescriptionShort, _promo.Description);
				}
			}

			AddMatrixData();
			
			var stop = new Stopwatch();
			stop.Start();
			// Suggestions run inside a try so a failure is logged with the URL and the rest of the
			// page still renders.
			try
			{
				BindSuggestions();
			}
			catch (Exception ex)
			{
				ExceptionLog.Log("Error while binding suggestions for product " + Request.RawUrl, ex);
			}

			AddCustomTexts(pro);
			AddGoogleEvents(Settings.Current, SessionVariable.CurrentOrder);
		}

        /// <summary>
        /// Runs only when Google is configured. A combined product sends every product of its group
        /// and a single product sends itself. The list is registered as _GoogleProducts and a
        /// startup script fires a gtag view_item event with those items.
        /// </summary>
        private void AddGoogleEvents(Pos.Shared.Settings settings, Pos.Shared.InternetOrder priceCalculator)
        {
            if (settings.IsGoogleConfigured)
            {
                List<Oblelor.Modules.Google.GoogleProduct> googleProducts = null;

                if (_product.IsCombine)
                {
                    var prods = _product.GetProductsSameGroup();
                    if (prods != null)
                    {
                        googleProducts = Oblelor.Modules.Google.GoogleProductList.GetGoogleProducts(prods, Db.Categories, priceCalculator, settings.LangDefault);
                    }
                }
                else
                {
                    googleProducts = Oblelor.Modules.Google.GoogleProductList.GetGoogleProducts(new Product[] { _product }, Db.Categories, priceCalculator, settings.LangDefault);
                }
                if (googleProducts != null)
                {
                    UtilWeb.RegisterJavascriptVariable(this.Page, "_GoogleProducts", googleProducts);
                    ClientScript.RegisterStartupScript(typeof(HomePage), "AddGoogleEvents" + GoogleEventAction.view_item_list.ToString(), "gtag(\"event\", \"view_item\", {\"items\" : _GoogleProducts});", true);
                }
            }
        }

        /// <summary>
        /// Builds the variant matrix for products sharing a group key. Everything is inside a try,
        /// so any failure leaves the page without matrix variables and logs the route's raw path.
        /// </summary>
        private void AddMatrixData()
		{
			try
			{
				if (!Settings.Current.GroupProducts || _product == null)
				{
					return;
				}
				string groupKey = _product.GroupByKey;
				if (string.IsNullOrWhiteSpace(groupKey))
				{
					return;
				}
				var listProducts = DatabaseInterface.GetGroupOf(groupKey);
				if(listProducts == null)
				{
					return;
				}
				// Only variants that are not hidden, are viewable online, and are allowed for the
				// customer's groups and the order's store take part.
				var products = listProducts.Where(p => p.Status != ProductStatus.HIDDEN && p.CanBeViewOnline && p.CanViewByGroupEffective(SessionVariable.CurrentCustomer?.IdGroups) && p.CanViewByStoreEffective(SessionVariable.CurrentOrder.IdStore)).ToList();
				if(products.Count== 0)
				{
					return;
				}
				List<MiniAttrib> attribs = new List<MiniAttrib>();
			
				// The first pass collects only matrix attributes visible online. When several
				// variants exist but nothing qualified, a second pass also accepts attributes
				// marked AddToDescription.
				foreach (var product in products)
				{
					CheckAttributToDisplayAndFilter(product);
				}
				if (products.Count > 1 && _attributesToExport.Count == 0)
				{
					foreach (var product in products)
					{
						CheckAttributToDisplayAndFilter(product, true);
					}
				}
				bool sortByAttributValue = false;
				// Attributes are sorted before export. sortByAttributValue turns on when the
				// default sorting attribute is one of them, which later forces the products
				// variable out even for a single variant.
				foreach (Attribut att in _attributesToExport.Keys.Select(idAttrib=>Db.Attributs.Cache(idAttrib)).SortAttribs())
				{
					attribs.Add(att.ToMini(true, _attributesToExport[att.Id]));
					if (Settings.Current.SortingDefaultAttrib == att.Id)
					{
						sortByAttributValue = true;
					}
				}
				//send filtrable values to goodpage
				UtilWeb.RegisterJavascriptVariable(this, "_attribFilter", Db.Attributs.SortAttribsId(_attributesForFilter));


				// Iterates a copy so the set can change inside the loop. An attribute that is
				// based on another removes that base from display, e.g. if 8 is based on 3 and
				// both are present, only 8 remains.
				foreach (var val in _attributesForDisplay.ToArray())
				{
					int idBasedOn = Db.Attributs.Cache(val)?.IdAttributeBasedOn ?? 0;
					if (idBasedOn != 0)
						_attributesForDisplay.Remove(idBasedOn);
				}
				var attribsDisplayed = Db.Attributs.SortAttribsId(_attributesForDisplay).ToList();
			
				// A pseudo-attribute "Format" with id -1 is added only when every variant has a
				// non-zero volume. Its value ids count from 1 over the distinct bulk titles in
				// normalized-volume order, e.g. "500 ml" then "1 L" give 1 and 2.
				var addFormat = products.All(p => p.Volume != decimal.Zero);
				var bulks = new Dictionary<string, ushort>();//Value of title, id
				if (addFormat)
				{
					MiniAttrib formatBulk = new MiniAttrib();
					formatBulk.Id = -1;
					formatBulk.Title = "Format";
					formatBulk.Values = new List<MiniAttribValue>();
					ushort lastVal = 0;
					foreach (var title in products.OrderBy(p => p.VolumeNormalized).Select(p => p.TitleBulk).Distinct())
					{
						formatBulk.Values.Add(new MiniAttribValue() { Id = ++lastVal, Text = title });
						bulks[title] = lastVal;
					}
					attribs.Add(formatBulk);
					attribsDisplayed.Add(formatBulk.Id);
				}

				UtilWeb.RegisterJavascriptVariable(this, "_attribDisplay", attribsDisplayed);
				UtilWeb.RegisterJavascriptVariable(this, "attribs", attribs);

				List<MiniProduct> prods = new List<MiniProduct>();
				MiniProduct currentProduct = null;

				HashSet<int> pictureIds = new HashSet<int>();
				// Distinct main pictures are counted; per-variant image URLs and photo lists are
				// sent only when variants do not all share one picture.
				foreach (var id in products.Select(p => p.PictureId))
				{
					if (!pictureIds.Contains(id))
					{
						pictureIds.Add(id);
					}
				}
				bool hasPicturesDiff = pictureIds.Count > 1;

				InternetOrder order = SessionVariable.CurrentOrder;
				HashSet<decimal> prices = new HashSet<decimal>();
				foreach (var price in products.Select(p => order.GetPriceOf(p)))
				{
					if (!prices.Contains(price))
					{
						prices.Add(price);
					}
				}
				bool hasPricesDiff = prices.Count > 1;

				var multiStore = MultipleStoreVisibleOnline;
				var currentStore = Db.Stores.Get(order.IdStore);

				if (!Settings.Current.PickStoreEnable) //no print of Inventory if Pickup in store is not activated.
				{
					currentStore = null; 
				}
				// Variants are emitted in normalized-volume order, which is also the tie order for
				// the attribute sort below.
				foreach (Product p in products.OrderBy(p => p.VolumeNormalized))
				{
					MiniProduct minip = new MiniProduct();
					minip.Id = p.Id;
					minip.Url = p.GetUrl();
					minip.Title = p.Title;
					minip.Attrib = new Dictionary<int, ushort>();
					minip.Attribs = new Dictionary<int, HashSet<ushort>>();

					// Negative stock figures are clamped to 0 before reaching the client.
					minip.InStock = Math.Max(0, GetQtyInStock(p,currentStore, order, multiStore));
					minip.CanBeAddedToCart = p.CanBeAddedToCart(order);
					minip.CannotBeShipped = p.CannotBeShipped;
					minip.IsRequiredAmount = p.IsGiftCard;
					minip.Specifications = ProductApi.ProductSpecificationToList(p);
					minip.Soon = p.IsPreOrderOrSoonAvailable;

					
					if (hasPicturesDiff)
					{
						minip.UrlImage = p.PictureUrl;
						minip.Photos = p.Pictures.ToArray();
					}

					minip.Price = p.Price;
					// PriceDiscount is set only when the order price differs from the list price,
					// so an unset value means no discount.
					decimal priceDiscount = order.GetPriceOf(p);
					if (p.Price != priceDiscount)
					{
						minip.PriceDiscount = priceDiscount;
					}

					// Each variant records the first value per attribute in Attrib and all of its
					// values in Attribs; attributes without values are left out of both maps.
					foreach (MiniAttrib attrib in attribs)
					{
						Attribut att = Db.Attributs.Cache(attrib.Id);
						var values = p.GetAttribValuesComplete(att);
						if (values != null && values.Count > 0)
						{
							minip.Attrib.Add(attrib.Id, values.First());
							minip.Attribs.Add(attrib.Id, values);
						}
					}
					// The bulk title is always in the map because it was built from these same
					// products.
					if (addFormat)
					{
						minip.Attrib.Add(-1, bulks[p.TitleBulk]);
					}

					prods.Add(minip);
					if (minip.Id == _product.Id)
					{
						currentProduct = minip;
					}
					
				}
				if ((prods.Count > 1 && attribs.Count  >= 1) || sortByAttributValue)  //No need to modify the page if there is no attrib or no need to case product must automatically change.
				{
					if (attribs.Count >= 1)
					{
						// OrderBy on a constant starts an ordered query so every attribute can be
						// chained with ThenBy by its sorting order. Ties keep the volume order.
						// The query is lazy and is evaluated when enumerated.
						var final = prods.OrderBy(a => 0);
						foreach (MiniAttrib att in attribs)
						{
							if (att.Id != -1) //a VirtualHtml attribut can be created, ignore it
							{
								var vals = Db.Attributs.Cache(att.Id).GetSortingOrder();
								final = final.ThenBy(p => vals.GetValueOrDefault(p.Attrib.GetValueOrDefault(att.Id)));
							}
						}
						UtilWeb.RegisterJavascriptVariable(this, "products", final);
					}
					else
					{
						UtilWeb.RegisterJavascriptVariable(this, "products", prods);
					}
				}
				UtilWeb.RegisterJavascriptVariable(this, "_matrixMaxElementBeforeDropDown", Settings.Current.MatrixMaxElementBeforeDropDown);
				// The current product is registered separately only when it survived the
				// visibility filter.
				if (currentProduct != null)
				{
					UtilWeb.RegisterJavascriptVariable(this, "product", currentProduct);
				}

				UtilWeb.RegisterJavascriptVariable (this, "_WebMatrixFilterSelectAllByDefault", Settings.Current.WebMatrixFilterSelectAllByDefault);
			}
			catch (Exception ex)
			{
				ExceptionLog.Log($"Failed to generated CombinedProductChoice for {RouteData.Values["Raw"]}", ex);
			}
		}

		/// <summary>
		/// Adds one product's qualifying attributes to the three page-level collections. Values of
		/// an attribute with a base attribute are also mapped to the base's reference values; the
		/// base becomes filterable when more than one reference value has been collected so far
		/// across all products.
		/// </summary>
		private void CheckAttributToDisplayAndFilter(Product product, bool addEvenIfNotMarkedAsMatrix=false)
		{
			if(product.AttributeValues == null)
				return;
			foreach (var kv in product.AttributeValues)
			{
				int idAttribut = kv.Key;
				Attribut att = Db.Attributs.Cache(idAttribut);
				if (att == null)
				{
					continue;
				}
				if ((att.IsMatrix && att.VisibleOnline) || (addEvenIfNotMarkedAsMatrix && att.AddToDescription ))
				{
					Attribut attBasedOn = Db.Attributs.Cache(att.IdAttributeBasedOn);
					if (attBasedOn != null)
					{
						if (attBasedOn.FilterProductPage)
						{
							int nbValueInBasedOn = 0;
							// Each call returns the running size of the base attribute's set, so
							// after the loop the count covers every product seen so far, e.g. red
							// then blue across two variants gives 2.
							foreach(var val in att.Values.Where(a=>kv.Value.Contains(a.Id)))
							{
								nbValueInBasedOn = AddValueToHash(_attributesToExport, attBasedOn.Id, val.ReferenceValues);
							}

							if (nbValueInBasedOn > 1)
							{
								_attributesForFilter.Add(attBasedOn.Id);
							}
						}

					}
					else if (att.FilterProductPage)
					{
						_attributesForFilter.Add(att.Id);
					}

					// Every qualifying attribute is displayed and exports its own value ids,
					// whether or not it has a base.
					_attributesForDisplay.Add(att.Id);
					AddValueToHash(_attributesToExport, att.Id, kv.Value);
				}
			}
		
		}

		/// <summary>
		/// Merges value ids into the set stored for an attribute and returns the set's new size.
		/// The first call copies the values rather than storing the caller's set; null values on a
		/// first call add nothing and return 0.
		/// </summary>
		private int AddValueToHash(Dictionary<int, HashSet<ushort>> dic, int idAttrib, HashSet<ushort> values)
		{
			if (!dic.TryGetValue(idAttrib, out var current))
			{
				if (values == null)
				{
					return 0;
				}
			
				dic[idAttrib] = new HashSet<ushort>(values);
				return (values.Count);
			}
			if (values != null)
			{
				current.UnionWith(values);
			}
			return (current.Count);
		}

		/// <summary>
		/// Products with no positive price get no structured data. The key StructuredDataProduct
		/// with the product type registers the block once per page.
		/// </summary>
		private void AddJsonLdStructuredData()
		{
			if (_product.Price <= 0)
			{
				return;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("<script type=\"application/ld+json\">");
			var product = new global::WebSite.Models.LdJson.Product(_product);
			sb.Append(JsonConvert.SerializeObject(product, Util.JsonSettings));
			sb.Append("</script>");
			ScriptManager.RegisterClientScriptBlock(Page, _product.GetType(), "StructuredDataProduct", sb.ToString(), false);
		}

		protected string RenderCategoryMenu
		{
			get
			{
				StringBuilder sb = new StringBuilder();
			
				MP.AddCategoriesToMenu(sb, 0, Db.Categories.GetRoot(), Db.Categories.Get(_product.IdCategoryDefault), null);
				return sb.ToString();
			}
		}

		/// <summary>
		/// Fills up to ProductNbSuggestions suggestions in stages: suggestion packs from product
		/// families, then sibling categories, then the ancestor categories one level at a time.
		/// Each stage takes only products not yet represented by their group key.
		/// </summary>
		private void BindSuggestions()
		{
			if (Settings.Current.ProductNbSuggestions <= 0)
			{
				return;
			}
			Dictionary<string, ProductPack> packs = new Dictionary<string, ProductPack>();
			// Packs are keyed by their ToString, so a pack produced twice is kept once.
			foreach (ProductPack pack in ProductFamily.FindAll().Select(f => f.GetSuggestionsFor(_product)).Where(p => p != null))
			{
				packs[pack.ToString()] = pack;
			}
			// A combined product with too few packs also gathers packs from the other products of
			// its group, stopping as soon as the target is reached.
			if (_product.IsCombine && packs.Count < Settings.Current.ProductNbSuggestions)
			{
				foreach (var otherProductInMatrix in DatabaseInterface.GetGroupOf(_product.GroupByKey))
				{
					foreach (ProductPack pack in ProductFamily.FindAll().Select(f => f.GetSuggestionsFor(otherProductInMatrix)).Where(p => p != null))
					{
						packs[pack.ToString()] = pack;
						if (packs.Count >= Settings.Current.ProductNbSuggestions)
						{
							break;
						}
					}
					if (packs.Count >= Settings.Current.ProductNbSuggestions)
					{
						break;
					}
				}
			}

			ProductPack[] arrayPack = packs.Values.ToArray();
			arrayPack.Shuffle();

			string currentMatrix = _product.GroupByKeyOrId;

			List<Product> suggestions = new List<Product>();
			HashSet<string> idMatrixAlreadyIn = new HashSet<string>();
			// Seeding with the current group key keeps other variants of the same product out of
			// the suggestions; each later addition blocks its own group the same way.
			idMatrixAlreadyIn.Add(currentMatrix);

			//by category first
			var prods = Product.AllWebSite().Where(p => p.Id != _product.Id && p.IsInStock(SessionVariable.CurrentOrder)).ToList();
			prods.Shuffle();

			foreach (var pack in arrayPack)
			{
				// Per-pack quota: the ceiling of the target count over the pack count, e.g. 6
				// suggestions over 4 packs gives 2.
				int nbCouldForPack = (int)Math.Ceiling(Util.SafeDivision(Settings.Current.ProductNbSuggestions, arrayPack.Length)); //Make sure we have different suggestions 

				if (suggestions.Count >= Settings.Current.ProductNbSuggestions)
				{
					break;
				}
				int nbPackToFind = 0;
				foreach (Product p in prods)
				{
					currentMatrix = p.GroupByKeyOrId;
					if (idMatrixAlreadyIn.Contains(currentMatrix))
					{
						continue;
					}

					if (pack.IsMatch(p))
					{
						suggestions.Add(p);
						idMatrixAlreadyIn.Add(currentMatrix);
						// The check uses the count before incrementing, so with a quota of 2 the
						// break happens on the third match of a pack.
						if (nbPackToFind++ >= nbCouldForPack)
						{
							break;
						}
					}
					if (suggestions.Count >= Settings.Current.ProductNbSuggestions)
					{
						break;
					}
				}
			}
			if (suggestions.Count < Settings.Current.ProductNbSuggestions)
			{
				var currentCat = Db.Categories.Get(_product.IdCategoryDefault);
				if (currentCat != null || _product.IdCategoryDefault == 0)
				{
					// A product without a default category starts from the root; otherwise the
					// search starts from its default category's parent.
					Category parentCat = _product.IdCategoryDefault == 0 ? Db.Categories.GetRoot() : Db.Categories.Get(currentCat.IdParent);
					if (parentCat != null)
					{
						var categoriesOrder = parentCat.IdChildren.ToList();
						// The product's own category is dropped from the siblings only when there
						// are more than two, e.g. [4, 7, 9] with 7 becomes [4, 9] while [4, 7]
						// stays as is.
						if (categoriesOrder.Count > 2)
						{
							categoriesOrder.Remove(_product.IdCategoryDefault);
						}

						// At most one product is taken per sibling category, since the inner loop
						// breaks after the first match.
						foreach (int idCat in categoriesOrder)
						{
							foreach (var product in prods)
							{
								if (suggestions.Count >= Settings.Current.ProductNbSuggestions)
								{
									goto EndListing;
								}
								currentMatrix = product.GroupByKeyOrId;
								if (idMatrixAlreadyIn.Contains(currentMatrix))
								{
									continue;
								}
								if (product.IdCategoriesComplete.Contains(idCat))
								{
									suggestions.Add(product);
									idMatrixAlreadyIn.Add(currentMatrix);
									break;
								}
							}
						}

						//random
						if (suggestions.Count < Settings.Current.ProductNbSuggestions)
						{
							// Each pass adds at most one product belonging to the current
							// ancestor, then climbs one level.
							while (true)
							{
								foreach (var product in prods)
								{
									if (suggestions.Count >= Settings.Current.ProductNbSuggestions)
									{
										goto EndListing;
									}
									currentMatrix = product.GroupByKeyOrId;
									if (idMatrixAlreadyIn.Contains(currentMatrix))
									{
										continue;
									}
									if (product.IdCategoriesComplete.Contains(parentCat.Id))
									{
										suggestions.Add(product);
										idMatrixAlreadyIn.Add(currentMatrix);
										break;
									}
								}
								// The climb stops at the root category. If Get returns null before that, the
								// next pass dereferences parentCat.
								if (parentCat.Id == Oblelor.Database.DatabaseCategory.IdRoot)
								{
									break;
								}
								parentCat = Db.Categories.Get(parentCat.IdParent);
							}
						}
					}
				}
			}

			EndListing:;


			//primary atrriute
			Attribut attribut = Db.Attributs.Cache(Settings.Current.SortingDefaultAttrib);
			// The current product's first value for the default sorting attribute, or 0 when that
			// attribute or value is missing.
			ushort primaryAttributValueToMatch = attribut != null ? (_product.GetAttribValues(attribut.Id)?.FirstOrDefault() ?? 0) : (ushort)0;
			List<ProductApi> suggestionsApi = new List<ProductApi>();
			var lang = Translation.Lang;
			var order = SessionVariable.CurrentOrder;
			foreach (var po in suggestions.Select(p=>p.GetTemplate()))
			{
				var suggestionApi = new ProductApi(po, lang, order,false,null);
				suggestionApi.UrlImage = po.PictureUrlThumbnail;
				// For combined suggestions, the thumbnail is switched to the group member carrying
				// the same primary value, when one exists.
				if (primaryAttributValueToMatch != 0 && po.IsCombine)
				{
					Product primaryPro = po.GetProductsSameGroup()?.FirstOrDefault(pro => pro.GetAttribValues(Settings.Current.SortingDefaultAttrib)?.Contains(primaryAttributValueToMatch) ?? false);
					if (primaryPro != null)
					{
						suggestionApi.UrlImage = primaryPro.PictureUrlThumbnail;
					}
				}

				suggestionsApi.Add(suggestionApi);
			}
			// The suggestions are sent to the client as ProductApi objects registered as
			// _suggestions.
			UtilWeb.RegisterJavascriptVariable(this, "_suggestions", suggestionsApi);
		}

		protected string Brand
		{
			get
			{
				// Returns the brand category link only when that category is visible online,
				// otherwise null.
				Category brand = _product.CategoryBrand;
				if (brand != null && brand.IsVisibleOnline)
				{
					return brand.GetLink(false);
				}
				return null;
			}
		}

		public bool IsStock
		{
			get
			{
				return _product.IsInStock(SessionVariable.CurrentOrder);
			}
		}


		[Obsolete]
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
				return HttpUtility.HtmlEncode(_product.TitleWeb);
			}
		}
		protected string ProductCode
		{
			get
			{
				return HttpUtility.HtmlEncode(_product.Code);
			}
		}
		public int IdProduct
		{
			get
			{
				return _product.Id;
			}
		}

		protected string Price
		{
			get
			{
				return _product.GetPriceHtml(_promo, "PDPrice");
			}
		}
		/// <summary>
		/// Builds the description block. The screen note is shown when present and
		/// WebDisplayScreenNote is enabled; category and distributor descriptions follow.
		/// </summary>
		protected string Descriptions
		{
			get
			{                
				StringBuilder sb = new StringBuilder();
				
				var description = string.Empty;
				var note = _product.NoteScreenWithCats;
				description += _product.Description;
				if (!string.IsNullOrWhiteSpace(description) || !string.IsNullOrWhiteSpace(note))
				{
					sb.AppendFormat("<div class=product-description itemprop=description>");
					if (!string.IsNullOrWhiteSpace(note) && Settings.Current.WebDisplayScreenNote)
					{
						sb.Append("<div class='product-note'>" + note + "</div>");
					}
					if (!string.IsNullOrWhiteSpace(description))
					{
						// Descriptions containing markup are parsed and every element keeps only
						// title, href, src, style, target and attributes whose name starts with
						// "data"; all others are removed. Attributes are copied to a list first so
						// removal does not disturb the iteration.
						if (description.Contains("<"))
						{
							var doc = new HtmlAgilityPack.HtmlDocument();
							doc.LoadHtml(description);

							foreach (var node in doc.DocumentNode.Descendants().Where(x => x.NodeType == HtmlNodeType.Element && x.HasAttributes))
							{
								foreach (var item in node.Attributes.ToList())
								{
									if (!item.Name.Equals("title", StringComparison.CurrentCultureIgnoreCase) &&
										!item.Name.Equals("href", StringComparison.CurrentCultureIgnoreCase) &&
										!item.Name.Equals("src", StringComparison.CurrentCultureIgnoreCase) &&
										!item.Name.Equals("style", StringComparison.CurrentCultureIgnoreCase) &&
										!item.Name.Equals("target", StringComparison.CurrentCultureIgnoreCase) &&
										!item.Name.StartsWith("data", StringComparison.CurrentCultureIgnoreCase)
									)
										node.Attributes.Remove(item);
								}
							}

							sb.Append(doc.DocumentNode.OuterHtml);
						}
						else
						{
							sb.Append(description);
						}
					}
					sb.Append("</div>");
				}

				// Categories and distributors are merged without duplicates, and ids that no
				// longer resolve are skipped.
				var categories = _product.IdCategoriesComplete.Union(_product.DistributorsEffective).Select(idCat=>Db.Categories.Get(idCat)).Where(c=>c!= null).ToArray();


				foreach (var cat in categories)
				{
					// Distributor categories get brand classes and others category classes, e.g.
					// distributor 5 gives "desc-from-brand brand-5".
					var type = cat.Type == CategoryType.DISTRIBUTEUR ? "desc-from-brand brand" : "product-description-from-category cat";
					var nameClass = $"{type}-{cat.Id}";
					// A category can contribute two blocks: DescriptionIncluded whenever it is
					// non-blank, and Description when IncludeDescriptionInProduct is set.
					if (!string.IsNullOrWhiteSpace(cat.DescriptionIncluded))
					{
						sb.Append("<div class=\"category-description " + nameClass+"\" title='" + HttpUtility.HtmlAttributeEncode(cat.Title) + "'>" + UtilWeb.TextToHtml(cat.DescriptionIncluded) + "</div>");
					}
					if (cat.IncludeDescriptionInProduct && !string.IsNullOrEmpty(cat.Description))
					{
						sb.Append("<div class=\"" + nameClass + "\" title='" + HttpUtility.HtmlAttributeEncode(cat.Title) + "'>" + UtilWeb.TextToHtml(cat.Description) + "</div>");
					}
				}


				return sb.ToString();
			}
		}
		[Obsolete("use by ToyShopSample and FenvoFen")]
		protected string CombinedProductChoice
		{
			get
			{
				return "<div id='combine-choices'></div>";
			}
		}

		public string Videos
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Concatenates the HTML of every video of the product and its categories; an empty
				// result means no videos.
				foreach(Video video in _product.VideosIncludingCategories)
				{
					sb.Append(video.ToHtml());
				}
				return sb.ToString();
			}
		}

		public bool IsInStock
		{
			get
			{
				return _product.IsInStock(SessionVariable.CurrentOrder);
			}
		}

        /// <summary>
        /// With no store or store 0 the order-based online quantity is used, otherwise the store's
        /// own quantity. In a single-store view with pickup disabled, the larger of the two
        /// applies, e.g. store 2 and order 5 give 5.
        /// </summary>
        private static decimal GetQtyInStock(Product product, Store store, InternetOrder order, bool multipleStoreVisibleOnline)
        {
            decimal qty = store == null || store.Id == 0 ? product.QtyAvailableOnline(order) : product.QtyAvailableOnline(store.Id);
            if (!multipleStoreVisibleOnline && !Settings.Current.PickStoreEnable)
            {
                qty = Math.Max(qty, product.QtyAvailableOnline(order));
            }
            return qty;
        }

        /// <summary>
        /// False when inventory is shown as all stores combined. Otherwise true when more than one
        /// active online store is listed: every store when PickStoreCanViewAllStore is set, else
        /// those for the current order.
        /// </summary>
        public bool MultipleStoreVisibleOnline
		{
			get
			{
				if (!Settings.Current.DisplayProductOnlineInventoryIsAllStores)
				{
					return DatabaseInterface.GetActiveStoresOnline(Settings.Current.PickStoreCanViewAllStore? null : SessionVariable.CurrentOrder).Count() > 1;
				}
				return false;
			}
		}

		/// <summary>
		/// Builds the stock markup: null for combined products and past events, a fixed in-stock
		/// line for virtual composites. Otherwise one li per store in multi-store mode, or one span
		/// computed from a blank store.
		/// </summary>
		public string Availability
		{
			get
			{
				if (_product.IsCombine || (_product.Type == ProductType.EVENT && _product.DateAvailableAt < DateTime.Today))
				{
					return null;
				}

                if (_product.Type == ProductType.COMPOSIT_VIRTUAL)
                {
                    return "<li class=in-stock>" + Translation.GetText("ProductAvailabilityNoneInventory") + "</li>";
				}

				InternetOrder order = SessionVariable.CurrentOrder;
				// addToStore marks a normal product that is in stock for the order; it lets an
				// empty store show a delay instead of not-in-stock.
				bool addToStore = _product.IsInStock(order) && _product.Type == ProductType.NORMAL;

				StringBuilder sb = new StringBuilder();
				var multipleStore = MultipleStoreVisibleOnline;
				List<Store> stores;
				if (multipleStore)
				{
					stores = DatabaseInterface.GetActiveStoresOnline(Settings.Current.PickStoreCanViewAllStore ? null : order).ToList();
				}
				else
				{
					stores = new List<Store>() { new Store() };
				}

				string ele = multipleStore ? "li" : "span"; 
				foreach (Store store in stores)
				{
					// Pre-orders and soon-available products skip every store entry and fall
					// through to the pre-order texts at the end.
					if (_product.IsPreOrderOrSoonAvailable)
					{
						break; //never allow to click for the planned order from the matrix
					}
					ProductInventory prodInvent = _product.GetInventoryForStoreOrAllStores(store.Id);

					decimal qty = GetQtyInStock(_product, store, order, multipleStore);
					int qtyInTransfer = (int)prodInvent.QtyInTransfer;
					string availableState;
					// The class is stock-available from one unit up, stock-delay when the product
					// can be brought in or is on order, else stock-not.
					if (qty >= 1)
					{
						availableState = "stock-available";
					}
					else if (addToStore || _product.Status == ProductStatus.ON_ORDER)
					{
						availableState = "stock-delay";
					}
					else
					{
						availableState = "stock-not";
					}
					sb.Append("<" + ele + " class=\"" + availableState + "\">");

					// Only one status icon is shown, in this priority: available, in transfer,
					// ordered, special order, transfer on demand.
					if (qty >= 1)
					{
						sb.Append("<div class=\"produitDispo\"></div>");
					}
					else if (qtyInTransfer >= 1)
					{
						sb.Append("<div class=\"produitTransfert\"></div>");
					}
					else if (prodInvent.QtyOrdered >= 1)
					{
						sb.Append("<div class=\"produitOrdered\"></div>");
					}
					else if (_product.Status == ProductStatus.ON_ORDER)
					{
						sb.Append("<div class=\"produitSpecialOrderOnly\"></div>");
					}
					else if (multipleStore && addToStore)
					{
						sb.Append("<div class=\"produitTransferOnDemand\"></div>");
					}
				
					if (multipleStore)
					{
						sb.Append(store.Name);
						sb.Append(": ");
					}
					if (_product.Status != ProductStatus.ON_ORDER || qty > 0)
					{
						if (qty <= 0 && !addToStore)
						{
							sb.AppendFormat("<span>" +Translation.GetText("CartNotInStockShort") + "</span>");
						}
						else
						{
							string qtyStr;
							// When inventory display is on, the integer count is shown and the
							// cast drops any fraction, e.g. 3.7 is passed as 3. Otherwise a
							// generic in-stock or not-in-stock text is shown.
							if (Settings.Current.WebDisplayInventory)
							{
								qtyStr = Util.DecimalToString((int)qty, false);
							}
							else if (qty > 0)
							{
								qtyStr = Translation.GetText("InStock", Translation.Format.Info);
							}
							else
							{
								qtyStr = Translation.GetText("CartNotInStockShort");
							}
							sb.Append("<span class=\"availability availability-" + availableState + "\">" + qtyStr + "</span>");
						}
					}


					// The transfer count takes precedence; supplier order counts and their
					// fallback texts show only when no transfer is displayed.
					if (Settings.Current.TransferCountDisplay && qtyInTransfer > 0)
					{
						sb.AppendFormat("<span class=\"availability-transfer\">{1}: {0:N0}</span>", qtyInTransfer, Translation.GetText("CartShipping"));
					}
					else if (Settings.Current.SupplierOrderCountDisplay)
					{
						decimal qtyOrdered = _product.GetQtyOrderedAtSupplier(store.Id);
						if (qtyOrdered > 0)
						{
							sb.AppendFormat("<span class=\"availability-ordered\">{1}: {0:N0}</span>", qtyOrdered, Translation.GetText("ProductAvailabilityOrdered"));
						}
						else if (_product.Status == ProductStatus.ON_ORDER && qty <= 0)
						{
							sb.AppendFormat("<span class=\"availability-special-order\">{0}</span>", Translation.GetText("SpecialOrder"));
						}
						else if (qty <= 0 && addToStore)
						{
							sb.AppendFormat("<span class=\"availability-delay\">{0}</span>", Translation.GetText("ProductAvailabilityDelay"));
						}
					}
					else if (_product.Status == ProductStatus.ON_ORDER && qty <= 0)
					{
						sb.AppendFormat("<span class=\"availability-special-order\">{0}</span>", Translation.GetText("SpecialOrder"));
					}
					else if (qty <= 0 && addToStore)
					{
						sb.AppendFormat("<span class=\"availability-delay\">{0}</span>", Translation.GetText("ProductAvailabilityDelay"));
					}

					sb.Append("</" + ele + ">");
				}

				// An empty store list still yields a single not-in-stock entry.
				if (stores.Count == 0)
				{
					sb.Append("<" + ele + " class=\"stock-not\">" + Translation.GetText("CartNotInStockShort") + "</" + ele + ">");
				}

				if (_product.IsPreOrderOrSoonAvailable)
				{
					if (_product.IsSoonAvailable)
					{
						sb.AppendFormat("<span class=\"soon-available-text\">" + Translation.GetText("ProductSoonAvailableWeb") + "</span>");
					}
					else if (_product.IsPreOrder)
					{
						sb.AppendFormat("<span class=\"stock-preorder\">" + Translation.GetText("PreOrder") + "</span>");
					}
				}
				return sb.ToString();
			}
		}
		
		protected string FacebookUrl
		{
			get
			{
				return string.Format("https://www.facebook.com/sharer/sharer.php?u=" + HttpUtility.UrlEncode(UtilUrl.ToAbsoluteUrl(_product.GetUrl())));
			}
		}

		/// <summary>
		/// Attribute id to the set of value ids seen across the group's variants; filled by
		/// CheckAttributToDisplayAndFilter and exported as the matrix attributes.
		/// </summary>
		private readonly Dictionary<int, HashSet<ushort>> _attributesToExport = new Dictionary<int, HashSet<ushort>>();
		/// <summary>
		/// Attribute ids the client may filter on, registered as _attribFilter.
		/// </summary>
		private readonly HashSet<int> _attributesForFilter = new HashSet<int>();
		/// <summary>
		/// Attribute ids to display, with base attributes pruned in AddMatrixData before
		/// registration as _attribDisplay.
		/// </summary>
		private readonly HashSet<int> _attributesForDisplay = new HashSet<int>();


		public string PinterestUrl
		{
			get
			{
				// Every part is URL-encoded: the absolute product URL, the absolute picture URL
				// and the title.
				return "https://www.pinterest.com/pin/create/button/?url=" + HttpUtility.UrlEncode(UtilUrl.ToAbsoluteUrl(_product.GetUrl())) + "&media=" + HttpUtility.UrlEncode(UtilUrl.ToAbsoluteUrl(_product.PictureUrl)) + "&description=" + HttpUtility.UrlEncode(_product.Title);
			}
		}

		protected string TweeterUrl
		{
			get
			{
				// The product URL fills both url and original_referer ({1} twice), and the
				// language code is lowercased.
				return string.Format("https://twitter.com/intent/tweet?text={0}&url={1}&original_referer={1}&lang={2}",
					HttpUtility.UrlEncode(_product.Title),
					HttpUtility.UrlEncode(UtilUrl.ToAbsoluteUrl(_product.GetUrl())),
					Translation.Lang.ToLower()
					);
			}
		}

		public string RenderAttributAssigned
		{
			get
			{
				return RenderAttributAssignedAtProduct(_product, Db);
			}
		}

		/// <summary>
		/// Renders non-matrix attributes that are visible online but not exported. A titled wrapper
		/// opens on the first value that resolves and closes only if it was opened, so attributes
		/// with no resolvable value print nothing. Each value links to a product listing filtered
		/// on that attribute value.
		/// </summary>
		public static string RenderAttributAssignedAtProduct(Product product, IDatabase db)
		{
			StringBuilder rendering = new StringBuilder();

			foreach (var attribut in db.Attributs.Find().Where(a => a.VisibleOnline && !a.IsMatrix && !a.ExportOnline))
			{
				var atts = product.GetAttribValues(attribut.Id);
				if (atts == null)
				{
					continue;
				}
				bool first = false;
				foreach (var valIdAtt in atts)
				{
					var val = attribut.GetValue(valIdAtt);
					if (val != null)
					{
						if (!first)
						{
							rendering.Append(string.Format("<div class='attrib attrib-{0}'><div class=\"attrib-title\">{1}</div><div class='attrib-values'>", attribut.Id, attribut.Name));
							first = true;
						}
						ProductListing p = new ProductListing(db);
						p.AttributFilterAdd(attribut.Id, val.Id);
						rendering.Append(string.Format("<a class=\"attrib-value\" href=\"{0}\" data-val={1}>{2}</a>", p.ToUrl(), val.Id, val.Title));
					}
				}
				if (first)
				{
					rendering.Append("</div></div>");
				}
			}
			return rendering.ToString();
		}
	}
}
