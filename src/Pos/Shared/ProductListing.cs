/*
 * Holds the filters of a product listing, reads them from an address, selects and sorts the web
 * site's products by them, and writes addresses and HTML filter links for them. The address
 * constructor fills the filters from the path and the query string. Filter runs every web product
 * through Match and caches the result by the name of the filter left aside; the side filters use
 * these results to count what each choice would show. Link methods work on a Clone, change one
 * filter and call ToUrl, so the listing itself is never altered. AddBrand and AttributFilterAdd
 * empty the cache but setting a property does not, so set properties before the first read of
 * products.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Oblelor;
using WebSite;

namespace Pos.Shared
{
    /// <summary>
    /// A listing of the products shown on the web site: a category, brands, a search, a promotion, all
    /// promotions, liquidations, discounts, new or favourite products, narrowed by attribute values, price
    /// and stock, with its sorting and page. ToUrl gives its address:
    /// /{lang}/c/{id}/{title} (category, the root is #1), /{lang}/m/{id}/{title} (brand),
    /// /{lang}/Promo/{id}/{title}, /{lang}/Promos, /{lang}/Liquidation, /{lang}/Rabais, /{lang}/Nouveautes,
    /// /{lang}/Favoris, /{lang}/Search.aspx?q=words; the other filters follow in the query string
    /// (cat, brand, promo, promos, liquidation, discount, new, fav, stock, attr=id-v.v,id-v, min, max,
    /// sort, page: from 1, or "all").
    /// </summary>
    public class ProductListing
    {
        /// <summary>
        /// A category id at or below this one means no category filter: every test below uses
        /// IdCategory &gt; IdRoot, and ToUrl writes 0 as the root.
        /// </summary>
        private const int IdRoot = Oblelor.Database.DatabaseCategory.IdRoot;
        private readonly IDatabase _db;
        /// <summary>
        /// Selected values by attribute id: within one attribute a product needs any one value, and
        /// across attributes it needs all of them.
        /// </summary>
        private Dictionary<int, HashSet<ushort>> _attributs = new Dictionary<int, HashSet<ushort>>();

        public ProductListing(IDatabase db)
        {
            _db = db;
            // The language starts as the current translation language; an address that starts with
            // fr or en replaces it.
            Lang = Translation.Lang;
        }

        /// <summary>The listing at the address (path, with its query string or, for the current request's path, the request's).</summary>
        public ProductListing(string url, IDatabase db) : this(db)
        {
            // A null url reads as the root path.
            var path = url ?? "/";
            string query = null;
            var index = path.IndexOf('?');
            if (index >= 0)
            {
                query = path.Substring(index + 1);
                path = path.Substring(0, index);
            }
            else
            {
                // When the url has no query string, the current request's query is used, but only
                // when the url is that request's path (ignoring case) and the request has more
                // than a bare "?".
                var request = HttpContext.Current?.Request;
                if (request != null && string.Equals(request.Url.AbsolutePath, path, StringComparison.OrdinalIgnoreCase) && request.Url.Query.Length > 1)
                {
                    query = request.Url.Query.Substring(1);
                }
            }
            AbsolutePath = query == null ? path : path + "?" + query;

            // For example, "/fr/c/12/x?brand=4,3" splits into fr, c, 12 and x. The language
            // becomes fr, the kind c sets IdCategory to 12, and the query then adds brands 4 and
            // 3.
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var i = 0;
            if (segments.Length > 0 && (segments[0].Equals("fr", StringComparison.OrdinalIgnoreCase) || segments[0].Equals("en", StringComparison.OrdinalIgnoreCase)))
            {
                Lang = segments[0].ToLowerInvariant();
                i = 1;
            }
            var kind = segments.Length > i ? segments[i].ToLowerInvariant() : "";
            // The id is the segment after the kind, read with Util.StrToInt and 0 as the fallback.
            var id = segments.Length > i + 1 ? Util.StrToInt(segments[i + 1], 0) : 0;
            // Any other kind, such as Search.aspx, sets no filter here; a search comes in through
            // q.
            switch (kind)
            {
                case "c": IdCategory = id; break;
                case "m": AddBrand(id); break;
                case "promo": IdPromotion = id; break;
                case "promos": IsPromos = true; break;
                case "liquidation": IsLiquidation = true; break;
                case "rabais": IsDiscount = true; break;
                case "nouveautes": IsNew = true; break;
                case "favoris": IsFavorite = true; break;
            }
            if (query != null)
            {
                ReadQuery(HttpUtility.ParseQueryString(query));
            }
        }

        private void ReadQuery(NameValueCollection q)
        {
            if (q["q"] != null) SearchQuery = q["q"];
            // cat is read first, then idCat; a zero id keeps the category from the path.
            var idCategory = Util.StrToInt(q["cat"] ?? q["idCat"], 0);
            if (idCategory != 0) IdCategory = idCategory;
            // A comma list of brand ids; zeros are dropped and each remaining id is added through
            // AddBrand.
            foreach (var idBrand in (q["brand"] ?? "").Split(',').Select(s => Util.StrToInt(s, 0)).Where(b => b != 0)) AddBrand(idBrand);
            var idPromotion = Util.StrToInt(q["promo"], 0);
            if (idPromotion != 0) IdPromotion = idPromotion;
            // The flags are combined with |=, so the query can add a flag but never clear one set
            // by the path.
            IsPromos |= q["promos"] == "1";
            IsLiquidation |= q["liquidation"] == "1";
            IsDiscount |= q["discount"] == "1";
            IsNew |= q["new"] == "1";
            IsFavorite |= q["fav"] == "1";
            IsFilterAvailableInStore |= q["stock"] == "1";
            // The format is id-v.v,id-v: "5-1.3,7-2" selects values 1 and 3 of attribute 5 and
            // value 2 of attribute 7. A part without exactly one dash or with id 0 is skipped, and
            // so is a value that is not a ushort. An absent attr yields one empty part, which is
            // skipped.
            foreach (var part in (q["attr"] ?? "").Split(','))
            {
                var pair = part.Split('-');
                var idAttribut = Util.StrToInt(pair[0], 0);
                if (pair.Length == 2 && idAttribut != 0)
                {
                    foreach (var value in pair[1].Split('.'))
                    {
                        if (ushort.TryParse(value, out var v)) AttributFilterAdd(idAttribut, v);
                    }
                }
            }
            // TryParse leaves 0 on failure and 0 means no bound, so an absent or malformed min or
            // max removes that bound.
            decimal.TryParse(q["min"], NumberStyles.Number, CultureInfo.InvariantCulture, out var min);
            decimal.TryParse(q["max"], NumberStyles.Number, CultureInfo.InvariantCulture, out var max);
            PriceMin = min;
            PriceMax = max;
            if (Enum.TryParse(q["sort"], true, out ProductListSorting sorting)) Sorting = sorting;
            // Addresses count pages from 1 and Page counts from 0: page=3 gives Page 2. page=1, 0
            // or anything non-numeric leaves Page at 0, and page=all gives -1.
            if (q["page"] == "all") Page = -1;
            else if (Util.StrToInt(q["page"], 0) > 1) Page = Util.StrToInt(q["page"], 0) - 1;
        }

        #region Filters
        public string Lang { get; set; }
        /// <summary>The address asked for (with its query string when it had one).</summary>
        public string AbsolutePath { get; set; }
        public int IdCategory { get; set; }
        /// <summary>The brands (categories of type Brand); null for none.</summary>
        public HashSet<int> IdBrands { get; set; }
        public int IdPromotion { get; set; }
        public bool IsPromos { get; set; }
        public bool IsLiquidation { get; set; }
        public bool IsDiscount { get; set; }
        public bool IsNew { get; set; }
        public bool IsFavorite { get; set; }
        /// <summary>Only the products in stock for the visitor's order.</summary>
        public bool IsFilterAvailableInStore { get; set; }
        public string SearchQuery { get; set; }
        public bool IsSearchQueryDefined => !string.IsNullOrWhiteSpace(SearchQuery);
        /// <summary>From 0; -1 shows all the products on one page.</summary>
        public int Page { get; set; }
        public ProductListSorting Sorting { get; set; }
        /// <summary>Price range; 0 for no bound.</summary>
        public decimal PriceMin { get; set; }
        public decimal PriceMax { get; set; }

        public void AddBrand(int idBrand)
        {
            // The set is created on first use, so null and empty both mean no brand filter;
            // changing the brands empties the product cache.
            if (IdBrands == null) IdBrands = new HashSet<int>();
            IdBrands.Add(idBrand);
            _filtered.Clear();
        }

        public void AttributFilterAdd(int idAttribut, ushort value)
        {
            if (!_attributs.TryGetValue(idAttribut, out var values)) _attributs[idAttribut] = values = new HashSet<ushort>();
            values.Add(value);
            _filtered.Clear();
        }

        public bool AttributFilterContains(int idAttribut, ushort value) => _attributs.TryGetValue(idAttribut, out var values) && values.Contains(value);

        /// <summary>
        /// Each brand and each attribute value counts as one filter, and the price range counts as
        /// one whatever its bounds: category 12 with brand 3 gives 2.
        /// </summary>
        private int FilterCount =>
            (IdCategory > IdRoot ? 1 : 0) + (IdBrands?.Count ?? 0) + (IdPromotion != 0 ? 1 : 0) + (IsPromos ? 1 : 0) + (IsLiquidation ? 1 : 0)
            + (IsDiscount ? 1 : 0) + (IsNew ? 1 : 0) + (IsFavorite ? 1 : 0) + (IsFilterAvailableInStore ? 1 : 0) + (IsSearchQueryDefined ? 1 : 0)
            + _attributs.Sum(a => a.Value.Count) + (PriceMin != 0 || PriceMax != 0 ? 1 : 0);

        /// <summary>Filters combined (a category and a brand, two attribute values...): kept out of search engines.</summary>
        public bool HasMoreThanOneFilter => FilterCount > 1;
        #endregion

        #region Products
        /// <summary>
        /// The visitor's order from the session, or null outside a request or session. It is passed
        /// to the stock check and to the promotion context.
        /// </summary>
        private static InternetOrder Order => HttpContext.Current?.Session != null ? SessionVariable.CurrentOrder : null;

        /// <summary>
        /// Search words and product text both go through Product.UriKey, so they are compared in
        /// the same form.
        /// </summary>
        private static string Normalize(string text) => Product.UriKey(text);

        /// <summary>The product passes the filters, but the one named by skip (category, brand, price, attr).</summary>
        private bool Match(Product p, string skip, List<Promotion> promotions, string[] words)
        {
            // skip lets the side filters count products as if their own filter were off; the new,
            // favourite, promotion, stock and search tests are never skipped.
            if (skip != "category" && IdCategory > IdRoot && !p.IdCategoriesComplete.Contains(IdCategory)) return false;
            if (skip != "brand" && IdBrands != null && IdBrands.Count > 0 && !IdBrands.Contains(p.IdCategoryBrand)) return false;
            if (skip != "price" && PriceMin != 0 && p.Price < PriceMin) return false;
            if (skip != "price" && PriceMax != 0 && p.Price > PriceMax) return false;
            if (IsNew && !p.IsNewProduct()) return false;
            if (IsFavorite && !p.IsFavorite) return false;
            // A null promotion list means no promotion filter; an empty list, as for an unknown
            // promotion id, lets no product through.
            if (promotions != null && !promotions.Any(promotion => promotion.IsAffecting(p))) return false;
            if (IsFilterAvailableInStore && !p.IsInStock(Order)) return false;
            foreach (var filter in _attributs)
            {
                if (skip == "attr" + filter.Key) continue;
                // A product without the attribute fails; a product that has it passes on any
                // shared value.
                if (p.AttributeValues == null || !p.AttributeValues.TryGetValue(filter.Key, out var values) || !values.Overlaps(filter.Value)) return false;
            }
            if (words != null)
            {
                // Every search word must appear as a substring of the French and English titles,
                // the code and the brand's French title joined together.
                var text = Normalize(string.Join(" ", p.TitleFr, p.TitleEn, p.Code, p.CategoryBrand?.TitleFr));
                if (!words.All(w => text.Contains(w))) return false;
            }
            return true;
        }

        /// <summary>The promotions whose products the listing shows; null when it isn't a promotion listing.</summary>
        private List<Promotion> ListedPromotions()
        {
            // A single promotion wins over the promos, liquidation and discount flags.
            if (IdPromotion != 0)
            {
                var promotion = Promotion.Cache(IdPromotion);
                return promotion == null ? new List<Promotion>() : new List<Promotion> { promotion };
            }
            if (!IsPromos && !IsLiquidation && !IsDiscount) return null;
            // Only promotions without points that Promotion.FilterByContext keeps for the
            // visitor's order are considered. The promos flag takes all of them; the other flags
            // take only liquidations or discounts, with permanent promotions counting as
            // discounts.
            return Promotion.FilterByContext(Promotion.FindAll(), Order).Where(p => p.Points == 0 &&
                (IsPromos || (IsLiquidation && p.IsLiquidation) || (IsDiscount && (p.IsDiscount || p.IsPermanent)))).ToList();
        }

        /// <summary>The products passing the filters but one (category, brand, price, attr{id}).</summary>
        public List<Product> ProductsWithoutFilter(string filter) => Filter(filter);

        /// <summary>The products passing the filters, by the filter left aside.</summary>
        private Dictionary<string, List<Product>> _filtered = new Dictionary<string, List<Product>>();

        private List<Product> Filter(string skip)
        {
            // The cache key is the name of the skipped filter, with "" for none, so
            // ProductsWithoutFilter("") and Products share one list.
            if (_filtered.TryGetValue(skip ?? "", out var filtered)) return filtered;
            // Words are split on single spaces, and words left empty after normalizing are
            // dropped.
            var words = IsSearchQueryDefined ? SearchQuery.Split(' ').Select(Normalize).Where(w => w.Length > 0).ToArray() : null;
            var promotions = ListedPromotions();
            return _filtered[skip ?? ""] = Product.AllWebSite().Where(p => Match(p, skip, promotions, words)).ToList();
        }

        /// <summary>The products of the listing, all its filters applied, unsorted.</summary>
        public List<Product> Products => Filter(null);

        /// <summary>The products of the listing in its order (a new list).</summary>
        public List<Product> GetProductSorted()
        {
            var products = Products;
            IEnumerable<Product> sorted;
            switch (Sorting)
            {
                case ProductListSorting.PriceAsc: sorted = products.OrderBy(p => p.Price).ThenBy(p => p.Title); break;
                case ProductListSorting.PriceDesc: sorted = products.OrderByDescending(p => p.Price).ThenBy(p => p.Title); break;
                case ProductListSorting.Newest: sorted = products.OrderByDescending(p => p.DateCreated).ThenByDescending(p => p.Id); break;
                case ProductListSorting.Name: sorted = products.OrderBy(p => p.Title, StringComparer.CurrentCultureIgnoreCase); break;
                // The default order depends on the listing: newest first for new products, most
                // recently starred first for favourites, and by title otherwise.
                default:
                    if (IsNew) sorted = products.OrderByDescending(p => p.DateCreated).ThenByDescending(p => p.Id);
                    else if (IsFavorite) sorted = products.OrderByDescending(p => p.DateProductStar);
                    else sorted = products.OrderBy(p => p.Title, StringComparer.CurrentCultureIgnoreCase);
                    break;
            }
            // ToList gives a new list, so sorting never changes the cached Products list.
            return sorted.ToList();
        }
        #endregion

        #region Addresses
        private ProductListing Clone()
        {
            // MemberwiseClone shares reference fields, so the brand and attribute sets are copied
            // and the cache is replaced; changes to the clone never reach this listing or its
            // cached product lists.
            var clone = (ProductListing)MemberwiseClone();
            clone.IdBrands = IdBrands == null ? null : new HashSet<int>(IdBrands);
            clone._attributs = _attributs.ToDictionary(a => a.Key, a => new HashSet<ushort>(a.Value));
            clone._filtered = new Dictionary<string, List<Product>>();
            return clone;
        }

        private Category GetCategory(int id) => _db.Categories.Cache(id);

        /// <summary>The listing's own address.</summary>
        public string ToUrl()
        {
            var query = new List<string>();
            string path;
            string kind = null;
            // The path takes the first filter in this order: search, one promotion, promos,
            // liquidation, discount, new, favourites, a single brand without a category, and
            // otherwise the category (0 becomes the root). kind names the filter the path carries
            // so it is not repeated in the query. A search sets no kind, so all other filters go
            // to the query.
            if (IsSearchQueryDefined)
            {
                path = $"/{Lang}/Search.aspx";
                query.Add("q=" + HttpUtility.UrlEncode(SearchQuery.Trim()));
            }
            else if (IdPromotion != 0)
            {
                var promotion = Promotion.Cache(IdPromotion);
                path = $"/{Lang}/Promo/{IdPromotion}/{Product.UriKey(promotion?.DescriptionShort ?? promotion?.Description)}";
                kind = "promo";
            }
            else if (IsPromos) { path = $"/{Lang}/Promos"; kind = "promos"; }
            else if (IsLiquidation) { path = $"/{Lang}/Liquidation"; kind = "liquidation"; }
            else if (IsDiscount) { path = $"/{Lang}/Rabais"; kind = "discount"; }
            else if (IsNew) { path = $"/{Lang}/Nouveautes"; kind = "new"; }
            else if (IsFavorite) { path = $"/{Lang}/Favoris"; kind = "fav"; }
            else if (IdCategory <= IdRoot && IdBrands != null && IdBrands.Count == 1)
            {
                var idBrand = IdBrands.First();
                path = $"/{Lang}/m/{idBrand}/{Product.UriKey(GetCategory(idBrand)?.GetTitle(Lang))}";
                kind = "brand";
            }
            else
            {
                var id = IdCategory == 0 ? IdRoot : IdCategory;
                path = $"/{Lang}/c/{id}/{Product.UriKey(GetCategory(id)?.GetTitle(Lang))}";
                kind = "category";
            }

            // Brand ids, attribute ids and their values are written in ascending order, so the
            // same filters always give the same address: category 12, brands 4 and 3 and Page 1
            // give /fr/c/12/title-key?brand=3,4&page=2.
            if (kind != "category" && IdCategory > IdRoot) query.Add("cat=" + IdCategory);
            if (kind != "brand" && IdBrands != null && IdBrands.Count > 0) query.Add("brand=" + string.Join(",", IdBrands.OrderBy(b => b)));
            if (kind != "promo" && IdPromotion != 0) query.Add("promo=" + IdPromotion);
            if (kind != "promos" && IsPromos) query.Add("promos=1");
            if (kind != "liquidation" && IsLiquidation) query.Add("liquidation=1");
            if (kind != "discount" && IsDiscount) query.Add("discount=1");
            if (kind != "new" && IsNew) query.Add("new=1");
            if (kind != "fav" && IsFavorite) query.Add("fav=1");
            if (IsFilterAvailableInStore) query.Add("stock=1");
            if (_attributs.Any(a => a.Value.Count > 0))
            {
                query.Add("attr=" + string.Join(",", _attributs.Where(a => a.Value.Count > 0).OrderBy(a => a.Key).Select(a => a.Key + "-" + string.Join(".", a.Value.OrderBy(v => v)))));
            }
            if (PriceMin != 0) query.Add("min=" + PriceMin.ToString(CultureInfo.InvariantCulture));
            if (PriceMax != 0) query.Add("max=" + PriceMax.ToString(CultureInfo.InvariantCulture));
            if (Sorting != ProductListSorting.Default) query.Add("sort=" + Sorting);
            // Page goes back to counting from 1, and the first page writes no page at all.
            if (Page == -1) query.Add("page=all");
            else if (Page > 0) query.Add("page=" + (Page + 1));
            return query.Count == 0 ? path : path + "?" + string.Join("&", query);
        }

        public string ToUrlWithLang(string lang)
        {
            var clone = Clone();
            clone.Lang = lang;
            return clone.ToUrl();
        }

        public string ToUrlAtPage(int page)
        {
            var clone = Clone();
            clone.Page = page;
            return clone.ToUrl();
        }

        public string ToUrlWithSorting(ProductListSorting sorting)
        {
            var clone = Clone();
            clone.Sorting = sorting;
            // A new sorting starts again at the first page, as do the category, attribute, brand
            // and price links.
            clone.Page = 0;
            return clone.ToUrl();
        }

        /// <summary>The listing in that category, from its first page; nofollow when filters are combined there.</summary>
        public string ToUrlWithCategory(int idCategory, out bool nofollow)
        {
            var clone = Clone();
            clone.IdCategory = idCategory;
            clone.Page = 0;
            // nofollow is judged on the clone, with the new category counted among its filters.
            nofollow = clone.HasMoreThanOneFilter;
            return clone.ToUrl();
        }

        /// <summary>The listing with the attribute value added to its filters, or taken out when it is there.</summary>
        public string ToUrlToogleAttrib(int idAttrib, ushort value)
        {
            var clone = Clone();
            clone.Page = 0;
            if (clone.AttributFilterContains(idAttrib, value))
            {
                // Removing a value may leave an empty set, which ToUrl skips and FilterCount
                // counts as zero.
                clone._attributs[idAttrib].Remove(value);
            }
            else
            {
                clone.AttributFilterAdd(idAttrib, value);
            }
            return clone.ToUrl();
        }

        private string ToUrlWithBrandToogled(int idBrand)
        {
            var clone = Clone();
            clone.Page = 0;
            if (clone.IdBrands != null && clone.IdBrands.Contains(idBrand))
            {
                clone.IdBrands.Remove(idBrand);
                // A set that becomes empty goes back to null, so the clone again has no brand
                // filter.
                if (clone.IdBrands.Count == 0) clone.IdBrands = null;
            }
            else
            {
                clone.AddBrand(idBrand);
            }
            return clone.ToUrl();
        }

        private string ToUrlWithPrice(decimal min, decimal max)
        {
            var clone = Clone();
            clone.Page = 0;
            clone.PriceMin = min;
            clone.PriceMax = max;
            return clone.ToUrl();
        }
        #endregion

        #region Texts
        /// <summary>The description of its category, else of its promotion, else of its first brand that has one.</summary>
        public string Description()
        {
            // The category's description wins when it isn't blank. Otherwise a promotion listing
            // returns its promotion's description even when that is blank, and only without a
            // promotion are the brands tried, taking the first one found with a description.
            var category = IdCategory > IdRoot ? GetCategory(IdCategory) : null;
            if (!string.IsNullOrWhiteSpace(category?.Description)) return category.Description;
            if (IdPromotion != 0) return Promotion.Cache(IdPromotion)?.Description;
            return IdBrands?.Select(GetCategory).FirstOrDefault(b => !string.IsNullOrWhiteSpace(b?.Description))?.Description;
        }

        /// <summary>Links (address, title) from the home page down to the category's parent, or to the category itself with includeCurrent.</summary>
        public List<ac<string, string>> GetBreadcumbLinks(bool includeCurrent = false)
        {
            var links = new List<ac<string, string>> { new ac<string, string>($"/{Lang}/", Translation.GetText("Home")) };
            var category = IdCategory > IdRoot ? GetCategory(IdCategory) : null;
            if (category != null)
            {
                // The root is left out of the parents, the list is reversed and unknown ids are
                // dropped. Each link is a new listing that carries only the language and the
                // category, so no other filter carries into the trail.
                var chain = category.IdCategoryParents.Where(id => id != IdRoot).Reverse().Select(GetCategory).Where(c => c != null).ToList();
                if (includeCurrent) chain.Add(category);
                foreach (var c in chain)
                {
                    links.Add(new ac<string, string>(new ProductListing(_db) { Lang = Lang, IdCategory = c.Id }.ToUrl(), c.GetTitle(Lang)));
                }
            }
            return links;
        }
        #endregion

        #region Filters for the page
        private const string DefaultFilterTemplate = "<div class=\"filter\"><h3>{0}</h3><ul>{1}</ul></div>";

        /// <summary>
        /// The address goes through attribute encoding and the text through HTML encoding; the
        /// count is shown only with withCount.
        /// </summary>
        private static string FilterLink(string url, string text, int count, bool selected, bool withCount) =>
            string.Format("<li{0}><a rel=nofollow href=\"{1}\">{2}</a>{3}</li>", selected ? " class=selected" : "", HttpUtility.HtmlAttributeEncode(url),
                HttpUtility.HtmlEncode(text), withCount ? " <span class=count>(" + count + ")</span>" : "");

        /// <summary>The brands of the products (the brand filter aside), each a link adding or taking it out. Template: {0} title, {1} the items.</summary>
        public string RenderFilterByBrand(string template = null)
        {
            // Counts come from the listing with the brand filter off, so each brand shows how many
            // products choosing it would give. Products without a brand and brands that
            // GetCategory can't find are left out, and the rest are ordered by title.
            var brands = Filter("brand").Where(p => p.IdCategoryBrand != 0).GroupBy(p => p.IdCategoryBrand)
                .Select(g => new { Brand = GetCategory(g.Key), Count = g.Count() }).Where(b => b.Brand != null).OrderBy(b => b.Brand.Title).ToList();
            if (brands.Count == 0) return "";
            var items = string.Concat(brands.Select(b => FilterLink(ToUrlWithBrandToogled(b.Brand.Id), b.Brand.Title, b.Count, IdBrands?.Contains(b.Brand.Id) == true, true)));
            // The title is HTML-encoded before it goes into the template; the items are already
            // encoded.
            return string.Format(string.IsNullOrEmpty(template) ? DefaultFilterTemplate : template, HttpUtility.HtmlEncode(Translation.GetText("Brands")), items);
        }

        /// <summary>For each attribute shown online, the values of the products (that attribute's filter aside), each a link adding or taking it out.</summary>
        public string RenderFilterByAttribute(Page page, string template = null, bool withCount = true)
        {
            var sb = new StringBuilder();
            // Values and counts come from FilterByAttributeController; this method only places
            // each attribute's title and links into the template.
            foreach (var filter in new Oblelor.Views.ProductListing.FilterByAttributeController(this).Compute())
            {
                sb.AppendFormat(string.IsNullOrEmpty(template) ? DefaultFilterTemplate : template, HttpUtility.HtmlEncode(filter.Title),
                    string.Concat(filter.Values.Select(v => FilterLink(v.Url, v.Title, v.Count, v.Selected, withCount))));
            }
            return sb.ToString();
        }

        /// <summary>The sub-categories (of the category, or of the root) holding products of the listing, each a link to it.</summary>
        public string RenderFilterByCategory()
        {
            var current = GetCategory(IdCategory > IdRoot ? IdCategory : IdRoot);
            if (current == null) return null;
            // Counts are taken with the category filter off, so a sub-category's count is what
            // choosing it would show while the other filters are kept.
            var products = Filter("category");
            var items = new StringBuilder();
            foreach (var child in current.GetChildren())
            {
                var count = products.Count(p => p.IdCategoriesComplete.Contains(child.Id));
                // Only sub-categories with at least one product are listed, and none is ever
                // marked selected. With none, or with no current category, the method returns null
                // rather than an empty string.
                if (count > 0) items.Append(FilterLink(ToUrlWithCategory(child.Id, out _), child.Title, count, false, true));
            }
            return items.Length == 0 ? null : string.Format(DefaultFilterTemplate, HttpUtility.HtmlEncode(Translation.GetText("ByCategory")), items);
        }

        /// <summary>
        /// The ranges run from each step to the next: from 0 up to 25, from 25 up to 50, and so on,
        /// up to 1000 with no upper bound.
        /// </summary>
        private static readonly decimal[] PriceSteps = { 0, 25, 50, 100, 250, 500, 1000 };

        /// <summary>Price ranges holding products (the price filter aside), each a link to it; the range chosen is marked.</summary>
        public string RenderFilterByPrice()
        {
            var products = Filter("price");
            var items = new StringBuilder();
            for (var i = 0; i < PriceSteps.Length; i++)
            {
                var min = PriceSteps[i];
                // The last step has no upper bound, written as max 0.
                var max = i + 1 < PriceSteps.Length ? PriceSteps[i + 1] : 0;
                var count = products.Count(p => p.Price >= min && (max == 0 || p.Price < max));
                if (count > 0)
                {
                    var text = max == 0 ? $"{min:0} $ +" : $"{min:0} $ - {max:0} $";
                    // The link's upper bound is max - 0.01 because Match keeps prices equal to
                    // PriceMax. The 25 to 50 range links to min 25 and max 49.99, so a price of 50
                    // falls in the next range, just as in the count. A range is marked selected
                    // when the listing's bounds are exactly the link's.
                    items.Append(FilterLink(ToUrlWithPrice(min, max == 0 ? 0 : max - 0.01m), text, count, PriceMin == min && (PriceMax == 0 ? max == 0 : PriceMax == max - 0.01m), true));
                }
            }
            return items.Length == 0 ? null : string.Format(DefaultFilterTemplate, HttpUtility.HtmlEncode(Translation.GetText("Price")), items);
        }

        /// <summary>Gives the page's script the price range of the products (the price filter aside) and the one chosen: _filterByPrice {Min, Max, From, To}.</summary>
        public void CheckFilterByPrice(Page page)
        {
            // Min and max come from the listing with the price filter off; with no products both
            // are 0.
            var prices = Filter("price").Select(p => p.Price).ToList();
            UtilWeb.RegisterJavascriptVariable(page, "_filterByPrice", new
            {
                Min = prices.Count == 0 ? 0 : prices.Min(),
                Max = prices.Count == 0 ? 0 : prices.Max(),
                From = PriceMin,
                To = PriceMax,
            });
        }

        /// <summary>A link taking out each filter added to the listing (brands, attribute values, price, stock), then one taking them all out.</summary>
        public string RenderRemoveFilters()
        {
            var links = new List<KeyValuePair<string, string>>();
            // Each link comes from a clone with one filter taken out: a brand, an attribute value,
            // the price range or the stock filter.
            foreach (var idBrand in IdBrands ?? new HashSet<int>())
            {
                links.Add(new KeyValuePair<string, string>(ToUrlWithBrandToogled(idBrand), GetCategory(idBrand)?.Title));
            }
            foreach (var filter in _attributs)
            {
                var attribut = _db.Attributs.Cache(filter.Key);
                // An attribute value that has no title in the cache shows its number.
                links.AddRange(filter.Value.Select(v => new KeyValuePair<string, string>(ToUrlToogleAttrib(filter.Key, v), attribut?.GetValue(v)?.Title ?? v.ToString())));
            }
            if (PriceMin != 0 || PriceMax != 0)
            {
                links.Add(new KeyValuePair<string, string>(ToUrlWithPrice(0, 0), Translation.GetText("Price")));
            }
            if (IsFilterAvailableInStore)
            {
                var inStock = Clone();
                inStock.IsFilterAvailableInStore = false;
                inStock.Page = 0;
                links.Add(new KeyValuePair<string, string>(inStock.ToUrl(), Translation.GetText("InStock")));
            }
            if (links.Count == 0) return "";
            // The remove-all link clears brands, attribute values, price and stock, but keeps the
            // category, the promotion, the flags, the search and the sorting.
            var all = Clone();
            all.IdBrands = null;
            all._attributs.Clear();
            all.PriceMin = all.PriceMax = 0;
            all.IsFilterAvailableInStore = false;
            all.Page = 0;
            var sb = new StringBuilder();
            foreach (var link in links)
            {
                sb.AppendFormat("<a class=remove-filter rel=nofollow href=\"{0}\">{1} ✕</a> ", HttpUtility.HtmlAttributeEncode(link.Key), HttpUtility.HtmlEncode(link.Value));
            }
            sb.AppendFormat("<a class=remove-filters rel=nofollow href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(all.ToUrl()), HttpUtility.HtmlEncode(Translation.GetText("RemoveFilters")));
            return sb.ToString();
        }
        #endregion
    }
}
