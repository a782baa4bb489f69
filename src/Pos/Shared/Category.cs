using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Oblelor;
using WebSite;

namespace Pos.Shared
{
    /// <summary>A category of products, a brand or a supplier (table category); the root is #1.</summary>
    public class Category : StandardObject
    {
        public string TitleFr { get; set; }
        public string TitleEn { get; set; }
        public int IdParent { get; set; }
        public CategoryType Type { get; set; }
        /// <summary>The suppliers of a brand.</summary>
        public List<int> IdDistributors { get; set; }

        public string DescriptionFr { get; set; }
        public string DescriptionEn { get; set; }
        /// <summary>The text of its tile among the sub-categories of its parent.</summary>
        public string DescriptionSubCatFr { get; set; }
        public string DescriptionSubCatEn { get; set; }
        public Bilingual SeoTitle { get; set; } = new Bilingual();
        public Bilingual SeoDescription { get; set; } = new Bilingual();
        /// <summary>Its picture (table images); 0 for none.</summary>
        public int ImageId { get; set; }
        public bool Active { get; set; } = true;
        /// <summary>Values of the custom fields (attribute id: value ids) that the category's products get.</summary>
        public Dictionary<int, HashSet<ushort>> AttributeValues { get; set; }
        /// <summary>Deleted; undelete (admin/api/deleted-object-undelete) clears it.</summary>
        public bool IsDeleted { get; set; }
        /// <summary>Holds no products of its own: its listing shows its sub-categories as tiles.</summary>
        public bool WithoutProduct { get; set; }
        /// <summary>Categories are shown by this order, then by title.</summary>
        public int DisplayOrder { get; set; }
        /// <summary>The same as DisplayOrder; an import sets it to the source's position.</summary>
        [JsonIgnore]
        public int Delay { get => DisplayOrder; set => DisplayOrder = value; }
        /// <summary>When it was added in the shop an import read it from.</summary>
        public System.DateTime DateAdded { get; set; }
        /// <summary>A text added to the page of each of its products.</summary>
        public string DescriptionIncludedFr { get; set; }
        public string DescriptionIncludedEn { get; set; }
        /// <summary>Its description is added to the page of each of its products.</summary>
        public bool IncludeDescriptionInProduct { get; set; }
        /// <summary>Videos added to those of each of its products (Product.VideosIncludingCategories).</summary>
        public List<Video> Videos { get; set; }
        /// <summary>A note added to the screen note of each of its products (Product.NoteScreenWithCats).</summary>
        public string NoteScreen { get; set; }

        // A supplier's details, as its orders print them.
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Lang { get; set; }
        /// <summary>The shop's client number at the supplier.</summary>
        public string ClientIdAtSupplier { get; set; }
        /// <summary>A supplier's or brand's reference in the shop's other systems (normalized: letters and digits, lower case).</summary>
        public string Ref { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string Cell { get; set; }
        public string Email { get; set; }
        /// <summary>A supplier's password at the supplier intranet (UtilCrypto.ComputeMd5WithSalt of it).</summary>
        public string Password { get; set; }
        /// <summary>The token of a supplier's access link to the supplier intranet (its access e-mail carries it).</summary>
        public string OnlineAccessToken { get; set; }
        public string WebSite { get; set; }
        /// <summary>The supplier's account in the accounting.</summary>
        public string Accounting { get; set; }
        /// <summary>The person to reach at the supplier.</summary>
        public string Name { get; set; }
        public string Notes { get; set; }

        /// <summary>Its type as the admin pages name it.</summary>
        public string GetTypeStr() => Type == CategoryType.Supplier ? "Fournisseur" : Type == CategoryType.Brand ? "Marque" : "Catégorie";

        /// <summary>Its ancestor just under the root (itself when it is one); null when it is the root.</summary>
        public Category GrandParentCategory()
        {
            var categories = GlobalDb.DefaultNotNull.Categories;
            var seen = new HashSet<int>();
            for (var c = this; c != null && seen.Add(c.Id); c = categories.Cache(c.IdParent))
            {
                if (c.IdParent == Oblelor.Database.DatabaseCategory.IdRoot || c.IdParent == 0)
                {
                    return c.Id == Oblelor.Database.DatabaseCategory.IdRoot ? null : c;
                }
            }
            return null;
        }

        private static bool English => Translation.Lang == "en";

        /// <summary>The title in the current language (French when there is no English one).</summary>
        public string Title => English && !string.IsNullOrWhiteSpace(TitleEn) ? TitleEn : TitleFr;

        public string GetTitle(string lang) => lang == "en" && !string.IsNullOrWhiteSpace(TitleEn) ? TitleEn : TitleFr;

        [JsonIgnore]
        public string Description => English && !string.IsNullOrWhiteSpace(DescriptionEn) ? DescriptionEn : DescriptionFr;

        [JsonIgnore]
        public string DescriptionSubCat => English && !string.IsNullOrWhiteSpace(DescriptionSubCatEn) ? DescriptionSubCatEn : DescriptionSubCatFr;

        [JsonIgnore]
        public string DescriptionIncluded => English && !string.IsNullOrWhiteSpace(DescriptionIncludedEn) ? DescriptionIncludedEn : DescriptionIncludedFr;

        [JsonIgnore]
        public bool IsVisibleOnline => Active;

        /// <summary>A link to its listing, with rel=nofollow when nofollow.</summary>
        public string GetLink(bool nofollow) =>
            $"<a href=\"{HttpUtility.HtmlAttributeEncode(GetUrl())}\"{(nofollow ? " rel=\"nofollow\"" : "")}>{HttpUtility.HtmlEncode(Title)}</a>";

        /// <summary>The titles from below the root down to this category, separated by " > ".</summary>
        public string GetTitleFull()
        {
            var titles = new List<string>();
            var seen = new HashSet<int>();
            for (var c = this; c != null && c.Id != Oblelor.Database.DatabaseCategory.IdRoot && seen.Add(c.Id); c = c.IdParent == 0 ? null : GlobalDb.DefaultNotNull.Categories.Get(c.IdParent))
            {
                titles.Insert(0, c.Title);
            }
            return string.Join(" > ", titles);
        }

        public string GetTitleWithSupplierTag() => Type == CategoryType.Supplier ? Title + " (fournisseur)" : Title;

        /// <summary>The ids of its parents, the nearest first, up to the root.</summary>
        [JsonIgnore]
        public List<int> IdCategoryParents
        {
            get
            {
                var ids = new List<int>();
                var categories = GlobalDb.DefaultNotNull.Categories;
                for (var c = IdParent == 0 ? null : categories.Cache(IdParent); c != null && c.Id != Id && !ids.Contains(c.Id); c = c.IdParent == 0 ? null : categories.Cache(c.IdParent))
                {
                    ids.Add(c.Id);
                }
                return ids;
            }
        }

        /// <summary>Its sub-categories, active ones only unless includeInactive, in the order they are shown.</summary>
        public List<Category> GetChildren(bool includeInactive = false) =>
            GlobalDb.DefaultNotNull.Categories.Find().Where(c => c.IdParent == Id && c.Id != Id && (includeInactive || c.Active))
                .OrderBy(c => c.DisplayOrder).ThenBy(c => c.Title).ToList();

        [JsonIgnore]
        public List<int> IdChildren => GetChildren(true).Select(c => c.Id).ToList();

        /// <summary>Its listing's address: its products, or a brand's.</summary>
        public string GetUrl()
        {
            var listing = new ProductListing(GlobalDb.DefaultNotNull);
            if (Type == CategoryType.Brand)
            {
                listing.AddBrand(Id);
            }
            else
            {
                listing.IdCategory = Id;
            }
            return listing.ToUrl();
        }

        /// <summary>Its picture, else the picture of the first of the products that has one.</summary>
        public string GetImageUrl(IEnumerable<Product> products) =>
            ImageId != 0 ? Product.GetUrlPicture(ImageId, Title, 300) : products.FirstOrDefault(p => p.HasPicture)?.GetPictureUrl(300);

        /// <summary>The links to its parents and itself, as the listing shows them.</summary>
        public string GetBreadcrumb(ProductListing listing)
        {
            var sb = new StringBuilder("<nav class=\"breadcrumb\">");
            foreach (var link in listing.GetBreadcumbLinks())
            {
                sb.AppendFormat("<a href=\"{0}\">{1}</a> &gt; ", HttpUtility.HtmlAttributeEncode(link.a), HttpUtility.HtmlEncode(link.c));
            }
            sb.AppendFormat("<span>{0}</span></nav>", HttpUtility.HtmlEncode(Title));
            return sb.ToString();
        }

        public void Save() => GlobalDb.DefaultNotNull.Categories.Upsert(this);

        /// <summary>The key that finds a category by its title (any case), its parent and its type.</summary>
        public static string GetCacheKeyByName(string name, int idParent, CategoryType type) => $"{(int)type}/{idParent}/{name?.Trim().ToLowerInvariant()}";

        /// <summary>This category's GetCacheKeyByName.</summary>
        [JsonIgnore]
        public string CacheKeyByName => GetCacheKeyByName(TitleFr, IdParent, Type);
    }
}
