using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Oblelor;
using WebSite;

namespace Pos.Shared
{
    public class Product : StandardObject
    {
        public Product()
        {
        }

        /// <summary>A product; a new one (isNew) is dated now, with no supplier yet (an empty set the imports add to).</summary>
        public Product(bool isNew)
        {
            if (isNew)
            {
                DateCreated = DateTime.Now;
                IdCategorySuppliers = new HashSet<int>();
            }
        }

        /// <summary>A product as Product(bool); db is not kept: Save writes to the default database.</summary>
        public Product(bool isNew, IDatabase db) : this(isNew)
        {
        }

        public string Code { get; set; }
        public string TitleFr { get; set; }
        public string TitleEn { get; set; }
        public decimal Price { get; set; }
        public ProductStatus Status { get; set; }
        public ProductType Type { get; set; }
        public bool NoDiscount { get; set; }
        public bool NoPoints { get; set; }
        public bool NoFreeShipping { get; set; }
        /// <summary>S: standard taxes, F: federal tax only, Z: no tax.</summary>
        public char TaxCode { get; set; } = Transaction.DefautTax;
        /// <summary>Something shipped, not a service.</summary>
        public bool IsTangible { get; set; } = true;
        /// <summary>Shipping cost of the product; -1: none.</summary>
        public decimal ShippingCost { get; set; }
        public bool NotDisplayWebSite { get; set; }

        public string DescriptionFr { get; set; }
        public string DescriptionEn { get; set; }
        /// <summary>The categories the product is in (not their parents).</summary>
        public HashSet<int> IdCategories { get; set; } = new HashSet<int>();
        public int IdCategoryDefault { get; set; }
        public int IdCategoryBrand { get; set; }
        /// <summary>The primary picture (table images).</summary>
        public int PictureId { get; set; }
        /// <summary>All the pictures, the primary one first.</summary>
        public List<int> Pictures { get; set; } = new List<int>();
        public List<Video> Videos { get; set; } = new List<Video>();
        public DateTime DateCreated { get; set; }
        /// <summary>The date a pre-ordered product arrives, or the date of an event.</summary>
        public DateTime AvailableAt { get; set; }
        /// <summary>A favourite (star) product, since DateProductStar.</summary>
        public bool IsFavorite { get; set; }
        public DateTime DateProductStar { get; set; }
        /// <summary>The variants of one product share this key.</summary>
        public string GroupByKey { get; set; }
        /// <summary>The values (ids of Attribut.Values) of each attribute, by attribute id.</summary>
        public Dictionary<int, HashSet<ushort>> AttributeValues { get; set; }
        /// <summary>The inventory at each store, by store id.</summary>
        public Dictionary<int, ProductInventory> Inventories { get; set; }
        /// <summary>The specifications (table Specifications) the customer gives when ordering it.</summary>
        public List<int> Specifications { get; set; }
        /// <summary>Ordered before it arrives on AvailableAt; otherwise shown as soon available until then.</summary>
        public bool PreOrder { get; set; }
        /// <summary>Volume of a product sold in several formats (the variant's format).</summary>
        public decimal Volume { get; set; }
        public string Keywords { get; set; }
        public Bilingual SeoTitle { get; set; } = new Bilingual();
        public Bilingual SeoDescription { get; set; } = new Bilingual();
        /// <summary>The note shown to the cashiers (and online with the setting WebDisplayScreenNote).</summary>
        public string NoteScreen { get; set; }
        /// <summary>Only sold at the store, not shipped by mail.</summary>
        public bool CannotBeShipped { get; set; }
        /// <summary>The suppliers (categories of type Supplier) of the product.</summary>
        public HashSet<int> IdCategorySuppliers { get; set; }
        /// <summary>Only these customer groups see the product online; null for everyone.</summary>
        public HashSet<int> IdGroupsVisible { get; set; }
        /// <summary>Only the orders of these stores see the product online; null for all stores.</summary>
        public HashSet<int> IdStoresVisible { get; set; }

        /// <summary>A product made from its group of variants (GetTemplate), not stored.</summary>
        [JsonIgnore]
        public bool IsCombine { get; private set; }

        /// <summary>The highest price of the variants of a combined product.</summary>
        [JsonIgnore]
        public decimal PriceMax { get; private set; }

        private static bool English => Translation.Lang == "en";

        [JsonIgnore]
        public string Title => English && !string.IsNullOrWhiteSpace(TitleEn) ? TitleEn : TitleFr;

        /// <summary>The product as the admin's messages and logs name it.</summary>
        public override string ToString() => Title;

        [JsonIgnore]
        public string Description => English && !string.IsNullOrWhiteSpace(DescriptionEn) ? DescriptionEn : DescriptionFr;

        /// <summary>The title followed by the values of the attributes added to the description (a variant's size, colour...).</summary>
        [JsonIgnore]
        public string TitleWeb
        {
            get
            {
                if (IsCombine || AttributeValues == null)
                {
                    return Title;
                }
                var extras = new List<string>();
                foreach (var pair in AttributeValues)
                {
                    var attribut = GlobalDb.DefaultNotNull.Attributs.Cache(pair.Key);
                    if (attribut != null && attribut.AddToDescription)
                    {
                        extras.AddRange(pair.Value.Select(v => attribut.GetValue(v)?.Title).Where(t => !string.IsNullOrWhiteSpace(t)));
                    }
                }
                return extras.Count == 0 ? Title : Title + " " + string.Join(" ", extras);
            }
        }

        /// <summary>The title without the values of the variant.</summary>
        public string GetTitleNoExtra() => Title;

        [JsonIgnore]
        public Category CategoryBrand => IdCategoryBrand == 0 ? null : GlobalDb.DefaultNotNull.Categories.Cache(IdCategoryBrand);

        /// <summary>The product's categories with all their parents.</summary>
        [JsonIgnore]
        public HashSet<int> IdCategoriesComplete
        {
            get
            {
                var ids = new HashSet<int>();
                var categories = GlobalDb.DefaultNotNull.Categories;
                foreach (var id in (IdCategories ?? new HashSet<int>()).Concat(new[] { IdCategoryDefault }).Where(i => i != 0))
                {
                    for (var c = categories.Cache(id); c != null && ids.Add(c.Id); c = c.IdParent == 0 ? null : categories.Cache(c.IdParent))
                    {
                    }
                }
                return ids;
            }
        }

        /// <summary>The product's own page: /{lang}/p/{id}/{title}, /{lang}/p/{key} for a combined product.</summary>
        public string GetUrl(string lang = null)
        {
            lang = lang ?? Translation.Lang;
            if (IsCombine)
            {
                return $"/{lang}/p/{UriKey(GroupByKey)}";
            }
            var title = lang == "en" && !string.IsNullOrWhiteSpace(TitleEn) ? TitleEn : TitleFr;
            return $"/{lang}/p/{Id}/{UriKey(title)}";
        }

        /// <summary>The text as it stands in an address: lower case, without accents, words joined by "-".</summary>
        public static string UriKey(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in (text ?? "").Normalize(NormalizationForm.FormD).ToLowerInvariant())
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
                else if (sb.Length > 0 && sb[sb.Length - 1] != '-')
                {
                    sb.Append('-');
                }
            }
            return sb.ToString().Trim('-');
        }

        /// <summary>The address of the picture #idFile (table images), scaled down to size pixels when size is positive; null for none.</summary>
        public static string GetUrlPicture(int idFile, string title, int size) => idFile == 0 ? null : $"/i/{idFile}.jpg" + (size > 0 ? "?size=" + size : "");

        public string GetPictureUrl(int size) => GetUrlPicture(PictureId, TitleWeb, size);

        [JsonIgnore]
        public string PictureUrl => GetPictureUrl(0);

        [JsonIgnore]
        public string PictureUrlThumbnail => GetPictureUrl(300);

        [JsonIgnore]
        public bool HasPicture => PictureId != 0;

        /// <summary>The product's categories and their parents.</summary>
        private IEnumerable<Category> CategoriesComplete => IdCategoriesComplete.Select(GlobalDb.DefaultNotNull.Categories.Cache).Where(c => c != null);

        /// <summary>The pictures of the product, the primary first, then those of its categories.</summary>
        [JsonIgnore]
        public IEnumerable<int> PicturesIncludingCategories => new[] { PictureId }.Concat(Pictures).Concat(CategoriesComplete.Select(c => c.ImageId)).Where(id => id != 0).Distinct();

        /// <summary>The videos of the product.</summary>
        [JsonIgnore]
        public IEnumerable<Video> VideosInherited => Videos ?? new List<Video>();

        /// <summary>The videos of the product, then those of its categories.</summary>
        [JsonIgnore]
        public IEnumerable<Video> VideosIncludingCategories => VideosInherited.Concat(CategoriesComplete.Where(c => c.Videos != null).SelectMany(c => c.Videos));

        [JsonIgnore]
        public bool IsGiftCard => Code == "CertificatCadeau";

        /// <summary>Shown on the web site (at its address; Hidden ones are not listed).</summary>
        [JsonIgnore]
        public bool CanBeViewOnline => !NotDisplayWebSite;

        /// <summary>Still bought from the supplier when out of stock.</summary>
        [JsonIgnore]
        public bool CanBeReorder => Status != ProductStatus.Disabled;

        /// <summary>Can be ordered before it arrives, on AvailableAt.</summary>
        [JsonIgnore]
        public bool IsPreOrder => Type != ProductType.Event && PreOrder && AvailableAt > DateTime.Now;

        public bool IsNewProduct() => DateCreated >= DateTime.Today.AddDays(-7 * Settings.Current.NewProductNbWeeks);

        [System.Runtime.Serialization.OnDeserialized]
        private void SetInventoriesStore(System.Runtime.Serialization.StreamingContext context)
        {
            foreach (var inventory in Inventories ?? new Dictionary<int, ProductInventory>())
            {
                inventory.Value.IdStore = inventory.Key;
            }
        }

        /// <summary>The inventory at the store, created empty when there is none.</summary>
        public ProductInventory GetInventoryForStore(int idStore)
        {
            if (Inventories == null)
            {
                Inventories = new Dictionary<int, ProductInventory>();
            }
            if (!Inventories.TryGetValue(idStore, out var inventory))
            {
                inventory = Inventories[idStore] = new ProductInventory { IdStore = idStore };
            }
            return inventory;
        }

        /// <summary>Quantity on hand at all stores.</summary>
        [JsonIgnore]
        public decimal InStock => Inventories?.Values.Sum(i => i.Qty) ?? 0;

        /// <summary>The stores online, read once per request.</summary>
        private static List<Store> StoresOnline
        {
            get
            {
                var items = HttpContext.Current?.Items;
                if (items?["Product.StoresOnline"] is List<Store> cached)
                {
                    return cached;
                }
                var stores = DatabaseInterface.ActiveStoresOnline;
                if (items != null)
                {
                    items["Product.StoresOnline"] = stores;
                }
                return stores;
            }
        }

        /// <summary>Quantity the order can get: at its store when the customer picks one, else at the stores online.</summary>
        public decimal QtyAvailableOnline(InternetOrder order)
        {
            if (order != null && order.IdStore != 0 && Settings.Current.PickStoreEnable)
            {
                return QtyAvailableOnline(order.IdStore);
            }
            return StoresOnline.Sum(s => QtyAvailableOnline(s.Id));
        }

        public decimal QtyAvailableOnline(int idStore) => Inventories != null && Inventories.TryGetValue(idStore, out var inventory) ? inventory.Qty : 0;

        /// <summary>In stock for the order (services always are; an event while places are left).</summary>
        public bool IsInStock(InternetOrder order = null) => Type == ProductType.Service || QtyAvailableOnline(order) > 0;

        /// <summary>
        /// Can be ordered online: shown on the site, a single product (not a group), an event with
        /// places left and not past, anything else in stock, pre-ordered, ordered from the supplier
        /// on demand, or still bought from the supplier unless the settings keep products out of
        /// stock out of the cart.
        /// </summary>
        public bool CanBeAddedToCart(InternetOrder order = null)
        {
            if (!CanBeViewOnline || IsCombine)
            {
                return false;
            }
            if (Type == ProductType.Event)
            {
                return AvailableAt >= DateTime.Today && IsInStock(order);
            }
            return IsInStock(order) || IsPreOrder || Status == ProductStatus.SpecialOrederOnly
                || (CanBeReorder && !Settings.Current.PreventAddToCartIfOutOfStock);
        }

        /// <summary>The stores online that have it, for a title: " (Store: 3, Other: 1)"; empty when none has it.</summary>
        public string GetInventoryHtmlForAllStores()
        {
            if (Type == ProductType.Service)
            {
                return "";
            }
            var lines = StoresOnline.Select(s => new { s.Name, Qty = QtyAvailableOnline(s.Id) }).Where(s => s.Qty > 0)
                .Select(s => $"{HttpUtility.HtmlAttributeEncode(s.Name)}: {s.Qty:0.##}").ToList();
            return lines.Count == 0 ? "" : " (" + string.Join(", ", lines) + ")";
        }

        [JsonIgnore]
        public DateTime DateAvailableAt => AvailableAt;

        /// <summary>Arrives on AvailableAt, later than now, and cannot be pre-ordered.</summary>
        [JsonIgnore]
        public bool IsSoonAvailable => Type != ProductType.Event && !PreOrder && AvailableAt > DateTime.Now;

        [JsonIgnore]
        public bool IsPreOrderOrSoonAvailable => IsPreOrder || IsSoonAvailable;

        /// <summary>The format of the variant: its volume.</summary>
        [JsonIgnore]
        public string TitleBulk => Volume.ToString("0.###");

        [JsonIgnore]
        public decimal VolumeNormalized => Unit == BulkUnit.Gram ? Volume / 1000 : Volume;

        /// <summary>The product's note for the screen, then those of its categories.</summary>
        [JsonIgnore]
        public string NoteScreenWithCats => string.Join("<br />", new[] { NoteScreen }.Concat(CategoriesComplete.Select(c => c.NoteScreen)).Where(n => !string.IsNullOrWhiteSpace(n)));

        [JsonIgnore]
        public IEnumerable<int> DistributorsEffective => IdCategorySuppliers ?? new HashSet<int>();

        /// <summary>The category under the root that the default category is in.</summary>
        [JsonIgnore]
        public int IdCategoryRoot
        {
            get
            {
                var categories = GlobalDb.DefaultNotNull.Categories;
                var seen = new HashSet<int>();
                for (var c = categories.Cache(IdCategoryDefault); c != null && seen.Add(c.Id); c = categories.Cache(c.IdParent))
                {
                    if (c.IdParent == Oblelor.Database.DatabaseCategory.IdRoot || c.IdParent == 0)
                    {
                        return c.Id;
                    }
                }
                return 0;
            }
        }

        public bool CanViewByGroupEffective(IEnumerable<int> idGroups) =>
            IdGroupsVisible == null || IdGroupsVisible.Count == 0 || (idGroups != null && idGroups.Any(IdGroupsVisible.Contains));

        public bool CanViewByStoreEffective(int idStore) =>
            IdStoresVisible == null || IdStoresVisible.Count == 0 || idStore == 0 || IdStoresVisible.Contains(idStore);

        /// <summary>The key of the product's group; "#id" for a product in none.</summary>
        [JsonIgnore]
        public string GroupByKeyOrId => string.IsNullOrWhiteSpace(GroupByKey) ? "#" + Id : GroupByKey;

        /// <summary>The variants of the product's group shown online; null when it is in none.</summary>
        public List<Product> GetProductsSameGroup() => string.IsNullOrWhiteSpace(GroupByKey) ? null : DatabaseInterface.GetGroupOf(GroupByKey);

        /// <summary>The product as the pages list it: its group combined (GetCombined) when products are grouped, else itself.</summary>
        public Product GetTemplate()
        {
            if (IsCombine || !Settings.Current.GroupProducts)
            {
                return this;
            }
            var group = GetProductsSameGroup();
            return group != null && group.Count > 1 ? GetCombined(group) : this;
        }

        /// <summary>
        /// One product standing for the variants: the first one's titles, descriptions, categories and
        /// picture, the lowest price (and the highest as PriceMax), the inventories summed.
        /// </summary>
        public static Product GetCombined(IList<Product> group)
        {
            var first = group.FirstOrDefault(p => p.HasPicture) ?? group[0];
            var combined = (Product)first.MemberwiseClone();
            combined.IsCombine = true;
            combined.Price = group.Min(p => p.Price);
            combined.PriceMax = group.Max(p => p.Price);
            combined.IdCategories = new HashSet<int>(group.SelectMany(p => p.IdCategories ?? new HashSet<int>()));
            combined.Inventories = new Dictionary<int, ProductInventory>();
            foreach (var pair in group.Where(p => p.Inventories != null).SelectMany(p => p.Inventories))
            {
                var inventory = combined.GetInventoryForStore(pair.Key);
                inventory.Qty += pair.Value.Qty;
                inventory.QtyInTransfer += pair.Value.QtyInTransfer;
                inventory.QtyOrdered += pair.Value.QtyOrdered;
            }
            combined.AttributeValues = null;
            return combined;
        }

        /// <summary>The values of the attribute (ids of Attribut.Values); null when it has none.</summary>
        public HashSet<ushort> GetAttribValues(int idAttribut) =>
            AttributeValues != null && AttributeValues.TryGetValue(idAttribut, out var values) ? values : null;

        /// <summary>The values of the attribute; for an attribute based on another, the values of that one that they stand for.</summary>
        public HashSet<ushort> GetAttribValuesComplete(Attribut attribut)
        {
            if (attribut == null)
            {
                return null;
            }
            var values = GetAttribValues(attribut.Id);
            if (values != null)
            {
                return values;
            }
            var basedOn = AttributeValues?.Keys.Select(id => GlobalDb.DefaultNotNull.Attributs.Cache(id)).FirstOrDefault(a => a != null && a.IdAttributeBasedOn == attribut.Id);
            if (basedOn == null)
            {
                return null;
            }
            return new HashSet<ushort>(GetAttribValues(basedOn.Id).Select(basedOn.GetValue).Where(v => v?.ReferenceValues != null).SelectMany(v => v.ReferenceValues));
        }

        /// <summary>The titles of the attribute's values, separated by ", ".</summary>
        public string GetAttributValuesStr(int idAttribut)
        {
            var values = GetAttribValues(idAttribut);
            var attribut = GlobalDb.DefaultNotNull.Attributs.Cache(idAttribut);
            return values == null || attribut == null ? null : string.Join(", ", values.Select(attribut.GetValue).Where(v => v != null).Select(v => v.Title));
        }

        public bool IsAttributSet(int idAttribut, ushort idValue) => GetAttribValues(idAttribut)?.Contains(idValue) ?? false;

        /// <summary>Adds the value to those the product has of the attribute; for an attribute of one value, in place of it.</summary>
        public void AttributSet(int idAttribut, ushort idValue)
        {
            if (AttributeValues == null)
            {
                AttributeValues = new Dictionary<int, HashSet<ushort>>();
            }
            if (!AttributeValues.TryGetValue(idAttribut, out var values))
            {
                AttributeValues[idAttribut] = values = new HashSet<ushort>();
            }
            if (GlobalDb.DefaultNotNull.Attributs.Cache(idAttribut)?.CanAssignMultipleValues == false)
            {
                values.Clear();
            }
            values.Add(idValue);
        }

        /// <summary>The same as AttributeValues.</summary>
        [JsonIgnore]
        public Dictionary<int, HashSet<ushort>> Attributes { get => AttributeValues; set => AttributeValues = value; }

        /// <summary>The same as Pictures.</summary>
        [JsonIgnore]
        public List<int> PicturesSecondary { get => Pictures; set => Pictures = value; }

        /// <summary>The inventory at the store; with store 0, the inventories of the stores online summed.</summary>
        public ProductInventory GetInventoryForStoreOrAllStores(int idStore)
        {
            if (idStore != 0)
            {
                return Inventories != null && Inventories.TryGetValue(idStore, out var inventory) ? inventory : new ProductInventory();
            }
            var total = new ProductInventory();
            foreach (var store in StoresOnline)
            {
                var inventory = GetInventoryForStoreOrAllStores(store.Id);
                total.Qty += inventory.Qty;
                total.QtyInTransfer += inventory.QtyInTransfer;
                total.QtyOrdered += inventory.QtyOrdered;
            }
            return total;
        }

        /// <summary>Quantity ordered from the supplier for the store; with store 0, for the stores online.</summary>
        public decimal GetQtyOrderedAtSupplier(int idStore) => GetInventoryForStoreOrAllStores(idStore).QtyOrdered;

        /// <summary>
        /// The price as the product page shows it, in the class given: with a promotion that lowers it,
        /// the regular price struck out then the price with the rebate; else the price (from the lowest
        /// to the highest for a combined product).
        /// </summary>
        public string GetPriceHtml(Promotion promotion, string cssClass)
        {
            var rebate = promotion?.RebateAmount(this) ?? 0;
            if (rebate != 0)
            {
                return $"<div class=\"{cssClass}\"><del class=\"price-original\">{Price:c}</del> <span class=\"price-discount\">{Price - rebate:c}</span></div>";
            }
            var price = PriceMax > Price ? $"{Price:c} - {PriceMax:c}" : $"{Price:c}";
            return $"<div class=\"{cssClass}\"><span class=\"price\">{price}</span></div>";
        }

        /// <summary>The product's pictures as img elements, the primary one first.</summary>
        public string RenderImages()
        {
            var sb = new StringBuilder();
            var title = HttpUtility.HtmlAttributeEncode(TitleWeb);
            foreach (var id in PicturesIncludingCategories)
            {
                sb.Append($"<img class=\"product-image\" src=\"{GetUrlPicture(id, TitleWeb, 0)}\" alt=\"{title}\" />");
            }
            return sb.ToString();
        }

        /// <summary>The product of the given id, read once per request.</summary>
        public static Product Cache(int id)
        {
            if (id == 0)
            {
                return null;
            }
            var items = HttpContext.Current?.Items;
            var key = "Product#" + id;
            if (items?[key] is Product cached)
            {
                return cached;
            }
            var product = GlobalDb.DefaultNotNull.Products.Get(id);
            if (items != null && product != null)
            {
                items[key] = product;
            }
            return product;
        }

        /// <summary>All the products, read once per request.</summary>
        internal static List<Product> All()
        {
            var items = HttpContext.Current?.Items;
            if (items?["Product.All"] is List<Product> cached)
            {
                return cached;
            }
            var list = GlobalDb.DefaultNotNull.Products.Find();
            if (items != null)
            {
                items["Product.All"] = list;
            }
            return list;
        }

        /// <summary>The products listed on the web site: shown online and not hidden.</summary>
        public static List<Product> AllWebSite() => All().Where(p => p.CanBeViewOnline && p.Status != ProductStatus.Hidden).ToList();

        public void Save() => GlobalDb.DefaultNotNull.Products.Upsert(this);

        /// <summary>Saves the product as Save() does, on its own connection: the caller's connection and transaction are not used.</summary>
        public void Save(System.Data.SqlClient.SqlConnection sqlConnection, System.Data.SqlClient.SqlTransaction transaction = null) => Save();

        /// <summary>Forgets the copy of the product read during this request (its categories moved).</summary>
        public void ResetCaching() => HttpContext.Current?.Items.Remove("Product#" + Id);

        /// <summary>Deletes the product; the deleted objects keep a copy (admin/api/deleted-object-undelete puts it back).</summary>
        public void Delete() => GlobalDb.DefaultNotNull.Products.Delete(Id);

        /// <summary>The type as stored, a number.</summary>
        [JsonIgnore]
        public int TypeInt => (int)Type;

        /// <summary>Takes the custom field off the product.</summary>
        public void AttributRemove(int idAttribut) => AttributeValues?.Remove(idAttribut);

        /// <summary>Takes the value of the custom field off the product; the field too when it has no value left.</summary>
        public void AttributRemove(int idAttribut, ushort idValue)
        {
            if (AttributeValues != null && AttributeValues.TryGetValue(idAttribut, out var values) && values.Remove(idValue) && values.Count == 0)
            {
                AttributeValues.Remove(idAttribut);
            }
        }

        /// <summary>
        /// A product that takes its stock from another (ReInventoryIdProduct, ReInventoryQty of it for one unit) and is
        /// short at the store (quantity below 0) takes the whole units it lacks from that product: both are saved. Returns
        /// true when it did; the log (if any) gets a line.
        /// </summary>
        public bool CheckForReInventoring(int idStore, List<string> log)
        {
            var inventory = GetInventoryForStore(idStore);
            if (ReInventoryIdProduct == 0 || ReInventoryIdProduct == Id || ReInventoryQty <= 0 || inventory.Qty >= 0)
            {
                return false;
            }
            var source = GlobalDb.DefaultNotNull.Products.Get(ReInventoryIdProduct);
            if (source == null)
            {
                return false;
            }
            var units = Math.Ceiling(-inventory.Qty);
            source.GetInventoryForStore(idStore).Qty -= units * ReInventoryQty;
            inventory.Qty += units;
            source.Save();
            Save();
            log?.Add($"{this}: {units} de {source}");
            return true;
        }

        /// <summary>
        /// Takes out of every product what points to nothing: the inventories of stores that no longer exist and the custom
        /// fields left without a value. Returns how many products were saved.
        /// </summary>
        public static int CleanupInvalidData()
        {
            var stores = new HashSet<int>(GlobalDb.DefaultNotNull.Stores.Find().Select(s => s.Id));
            var count = 0;
            foreach (var product in GlobalDb.DefaultNotNull.Products.Find())
            {
                var changed = false;
                foreach (var idStore in (product.Inventories?.Keys ?? Enumerable.Empty<int>()).Where(id => !stores.Contains(id)).ToList())
                {
                    product.Inventories.Remove(idStore);
                    changed = true;
                }
                foreach (var idAttribut in (product.AttributeValues ?? new Dictionary<int, HashSet<ushort>>()).Where(a => a.Value == null || a.Value.Count == 0).Select(a => a.Key).ToList())
                {
                    product.AttributeValues.Remove(idAttribut);
                    changed = true;
                }
                if (changed)
                {
                    product.Save();
                    count++;
                }
            }
            return count;
        }

        /// <summary>Still in use: not a product no longer bought from the supplier (Disabled).</summary>
        public bool Active => Status != ProductStatus.Disabled;

        /// <summary>Forgets the products read during this request, so that the new-product window just saved applies to them.</summary>
        public static void FlushNewProduct() => CacheRemoveAll();

        /// <summary>Forgets the products read during this request, so that they are read again.</summary>
        public static void CacheRemoveAll()
        {
            var items = HttpContext.Current?.Items;
            if (items != null)
            {
                foreach (var key in items.Keys.OfType<string>().Where(k => k.StartsWith("product", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    items.Remove(key);
                }
            }
        }

        /// <summary>Cost of one unit, by part (CostTotal: their sum).</summary>
        public decimal CostMaterial { get; set; }
        public decimal CostShipping { get; set; }
        public decimal CostCustoms { get; set; }
        public decimal CostBuild { get; set; }
        public decimal CostLabor { get; set; }

        [JsonIgnore]
        public decimal CostTotal => CostMaterial + CostShipping + CostCustoms + CostBuild + CostLabor;

        /// <summary>Date of its last sale.</summary>
        public DateTime DateSales { get; set; }

        /// <summary>The unit a product sold in bulk is measured in.</summary>
        public BulkUnit Unit { get; set; }

        [JsonIgnore]
        public string CategoryBrandStr => CategoryBrand?.Title;

        /// <summary>The title of its default category.</summary>
        [JsonIgnore]
        public string CategoryStr => IdCategoryDefault == 0 ? null : GlobalDb.DefaultNotNull.Categories.Cache(IdCategoryDefault)?.Title;

        /// <summary>The transport part of the cost (CostShipping).</summary>
        [JsonIgnore]
        public decimal CostTransport => CostShipping;

        /// <summary>The tax of its tax code.</summary>
        public Tax GetTax() => Tax.Select(TaxCodeNotNull);

        [JsonIgnore]
        public string TitleFull => TitleWeb;

        public string GetTitle(DisplayTitleFormat format) => format == DisplayTitleFormat.WithAttribute ? TitleWeb : Title;

        /// <summary>The volume of one unit in the unit the reports show.</summary>
        [JsonIgnore]
        public decimal VolumeNormalizedDisplay => VolumeNormalized;

        /// <summary>Its brand and its suppliers.</summary>
        [JsonIgnore]
        public ISet<int> IdDistributorsAndBrand => new HashSet<int>(DistributorsEffective.Concat(new[] { IdCategoryBrand }).Where(id => id != 0));

        /// <summary>No stock, nothing ordered nor on its way: nothing keeps it.</summary>
        [JsonIgnore]
        public bool NotInUseAnymore => Inventories == null || Inventories.Values.All(i => i.Qty == 0 && i.QtyOrdered == 0 && i.QtyInTransfer == 0);

        /// <summary>Quantity on hand at the store; at every store for 0, none for a store that does not exist (-1).</summary>
        public decimal GetInventoryTotal(int idStore) =>
            idStore == 0 ? InStock : Inventories != null && Inventories.TryGetValue(idStore, out var inventory) ? inventory.Qty : 0;

        /// <summary>In one of the categories (with their sub-categories), or without category for -1; any product when none is given.</summary>
        public bool IsMatchingCategoryFilter(HashSet<int> idCategories)
        {
            if (idCategories == null || idCategories.Count == 0)
            {
                return true;
            }
            var own = IdCategoriesComplete;
            return own.Overlaps(idCategories) || (own.Count == 0 && idCategories.Contains(-1));
        }

        /// <summary>Has a value of the attribute (of itself or of an attribute based on it).</summary>
        public bool IsAttributSet(Attribut attribut) => GetAttribValuesComplete(attribut)?.Count > 0;

        /// <summary>Has that value of the attribute (of itself or of an attribute based on it).</summary>
        public bool IsAttributSetWithInherit(Attribut attribut, ushort idValue) => GetAttribValuesComplete(attribut)?.Contains(idValue) == true;

        /// <summary>The product of that code (any case), read once per request; null when none.</summary>
        public static Product Cache(string code) =>
            string.IsNullOrWhiteSpace(code) ? null : All().FirstOrDefault(p => string.Equals(p.Code, code.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>All the products: those read once per request, or read again.</summary>
        public static List<Product> FindAll(bool loadFromCache = true) => loadFromCache ? All() : GlobalDb.DefaultNotNull.Products.Find();

        /// <summary>The products listed on the web site, by id.</summary>
        public static Dictionary<int, Product> AllWebSiteDictionary(bool reload) => (!reload ? AllWebSite() : FindAll(false).Where(p => p.CanBeViewOnline && p.Status != ProductStatus.Hidden)).ToDictionary(p => p.Id);

        public string BarCode { get; set; }
        /// <summary>The same as BarCode.</summary>
        [JsonIgnore]
        public string Barcodes { get => BarCode; set => BarCode = value; }
        /// <summary>The product's code at its supplier.</summary>
        public string CodeSupplier { get; set; }
        /// <summary>A note printed under the product on the orders and invoices.</summary>
        public Bilingual NotePrint { get; set; }

        /// <summary>The print note in the current language; null for none.</summary>
        [JsonIgnore]
        public string NotePrintWithCats => NotePrint?.IsEmpty == false ? NotePrint.Text : null;

        /// <summary>Its tax code; the standard taxes when none is set.</summary>
        [JsonIgnore]
        public char TaxCodeNotNull => TaxCode == '\0' ? Transaction.DefautTax : TaxCode;

        /// <summary>The stock of all the stores; below 0 when more was sold than there was.</summary>
        [JsonIgnore]
        public decimal InStockOrCanBeCreatedWithNegative => InStock;

        [JsonIgnore]
        public string TitleWithBrand => (CategoryBrandStr + " " + Title).Trim();

        /// <summary>The thumbnail of its picture of that rank (0: the primary one); null for none.</summary>
        public string GetThumbnail(int index) => GetUrlPicture(PicturesIncludingCategories.ElementAtOrDefault(index), TitleWeb, 300);

        /// <summary>The products in the order of the default sorting attributes (Settings.SortingDefaultAttrib, 2 and 3), then by title.</summary>
        public static List<Product> Sort(List<Product> products)
        {
            var settings = Settings.Current;
            return products.OrderBy(p => p.GetAttributValuesStr(settings.SortingDefaultAttrib))
                .ThenBy(p => p.GetAttributValuesStr(settings.SortingDefaultAttrib2))
                .ThenBy(p => p.GetAttributValuesStr(settings.SortingDefaultAttrib3))
                .ThenBy(p => p.Title).ToList();
        }

        /// <summary>The product's id in the system it was imported from; 0 for none.</summary>
        public int IdReference { get; set; }
        /// <summary>The clearance price; 0 for none.</summary>
        public decimal PriceLiquidation { get; set; }
        /// <summary>The margin over the cost, in percent; kept as set when ProfitPercentageIsLock.</summary>
        public decimal ProfitPercentage { get; set; }
        public bool ProfitPercentageIsLock { get; set; }
        /// <summary>Shipping cost added for each unit.</summary>
        public decimal PerItemShippingCost { get; set; }
        /// <summary>A note only the employees read.</summary>
        public string NoteInternal { get; set; }
        /// <summary>Weighed at the counter: its price is for one kg.</summary>
        public bool SaleByWeight { get; set; }
        /// <summary>The weight of one unit, as the shop it was imported from gave it.</summary>
        public double Weight { get; set; }
        /// <summary>Bought by volume (a case, a bag) rather than by unit.</summary>
        public bool BulkPurchase { get; set; }
        /// <summary>The products added to the invoice with it (a deposit), by id, with their quantity for one unit.</summary>
        public Dictionary<int, decimal> SubItems { get; set; }
        /// <summary>The generic fields, named by the texts TextField1 to TextField3.</summary>
        public string TextField1Fr { get; set; }
        public string TextField1En { get; set; }
        public string TextField2Fr { get; set; }
        public string TextField2En { get; set; }
        public string TextField3Fr { get; set; }
        public string TextField3En { get; set; }
        /// <summary>Units in the lot the product is ordered in (a case of 12); 0 for single units.</summary>
        public int ReOrderGroupQty { get; set; }
        /// <summary>The reference unit of its bulk family, whose stock its sales take, and how many of that unit one of it holds; 0 for none.</summary>
        public int ReInventoryIdProduct { get; set; }
        public decimal ReInventoryQty { get; set; }

        /// <summary>Marked to be deleted rather than saved (a matrix's parent row in an import); not stored.</summary>
        [JsonIgnore]
        public bool IsDeleted { get; set; }

        /// <summary>Told when BarcodeAdd or AddPicture change the product.</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>The same as IdCategories.</summary>
        [JsonIgnore]
        public HashSet<int> IdCategoryDefaultComplete => IdCategories;

        /// <summary>The product's key in the system it was imported from (a Shopify handle, a Square token).</summary>
        public string CodeRef { get; set; }

        /// <summary>The code, else the barcode: the key some imports find products by.</summary>
        [JsonIgnore]
        public string CodeOrBarcode => string.IsNullOrWhiteSpace(Code) ? BarCode : Code;

        /// <summary>The barcodes of BarCode, which holds them separated by commas.</summary>
        [JsonIgnore]
        public string[] BarcodesParsed => (BarCode ?? "").Split(new[] { ',', ';', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Adds the barcode to those of the product, unless it has it already or it is blank.</summary>
        public void BarcodeAdd(string barcode)
        {
            barcode = barcode?.Replace(" ", "");
            if (string.IsNullOrWhiteSpace(barcode) || BarcodesParsed.Contains(barcode, StringComparer.OrdinalIgnoreCase))
            {
                return;
            }
            BarCode = string.Join(",", BarcodesParsed.Concat(new[] { barcode }));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(BarCode)));
        }

        /// <summary>Adds the picture (table images) to those of the product, as the primary one when it has none; false when it had it already.</summary>
        public bool AddPicture(int idPicture)
        {
            if (idPicture == 0 || PictureId == idPicture || (Pictures ?? (Pictures = new List<int>())).Contains(idPicture))
            {
                return false;
            }
            if (PictureId == 0)
            {
                PictureId = idPicture;
            }
            Pictures.Add(idPicture);
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Pictures)));
            return true;
        }

        /// <summary>Makes the picture (table images) the primary one.</summary>
        public void SetPictureId(int idPicture) => PictureId = idPicture;

        /// <summary>Measured in kg or g, and its volume is 1 kg.</summary>
        [JsonIgnore]
        public bool Is1Kg => (Unit == BulkUnit.Kilogram || Unit == BulkUnit.Gram) && VolumeNormalized == 1;

        /// <summary>The reference unit of a bulk family (BulkMatrixConfigure): in a group, with a volume, taking its stock from no other product.</summary>
        [JsonIgnore]
        public bool IsBulkReference => ReInventoryIdProduct == 0 && Volume > 0 && !string.IsNullOrWhiteSpace(GroupByKey);

        /// <summary>The key of the product's group; its title when it is in none.</summary>
        [JsonIgnore]
        public string GroupByKeyOrTitle => string.IsNullOrWhiteSpace(GroupByKey) ? Title : GroupByKey;

        private static bool SameKindOfUnit(BulkUnit a, BulkUnit b) => a == b || (a == BulkUnit.Kilogram || a == BulkUnit.Gram) && (b == BulkUnit.Kilogram || b == BulkUnit.Gram);

        /// <summary>
        /// Makes the products (saved, each with a volume: the formats of one product) a bulk family:
        /// one group (the reference's key, else its title), whose reference is the product already
        /// reference, else the smallest; each other one takes its stock from the reference
        /// (ReInventoryIdProduct), by its volume in the reference's. With remove, a product measured
        /// in another kind of unit than the reference is taken out of the family instead. Returns the
        /// reference; null for no product. Nothing is saved.
        /// </summary>
        public static Product BulkMatrixConfigure(List<Product> products, bool remove)
        {
            if (products == null || products.Count == 0)
            {
                return null;
            }
            var reference = products.FirstOrDefault(p => p.IsBulkReference) ?? products.OrderBy(p => p.VolumeNormalized).First();
            var key = string.IsNullOrWhiteSpace(reference.GroupByKey) ? reference.TitleFr : reference.GroupByKey;
            reference.GroupByKey = key;
            reference.ReInventoryIdProduct = 0;
            reference.ReInventoryQty = 0;
            foreach (var product in products.Where(p => p != reference))
            {
                if (remove && !SameKindOfUnit(product.Unit, reference.Unit))
                {
                    product.GroupByKey = null;
                    product.ReInventoryIdProduct = 0;
                    product.ReInventoryQty = 0;
                    continue;
                }
                product.GroupByKey = key;
                product.ReInventoryIdProduct = reference.Id;
                product.ReInventoryQty = Util.SafeDivision(product.VolumeNormalized, reference.VolumeNormalized);
            }
            return reference;
        }

    }
}
