/*
 * Reads an uploaded JSON array of Snipcart-style products and creates or updates the matching
 * store products. The click handler first caches every existing product that has a code in
 * _productsExistingByCode, keyed by that code. GetProductByCode returns a cached product, or
 * creates a new one and adds it to the cache. Each source item maps to one product for each
 * variant that has a format, or to a single product when it has no variants. UpdateProduct copies
 * the fields, saves only when something changed and reports whether it saved, so the handler can
 * count saved products.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Oblelor;
using Newtonsoft.Json;
using Pos.Shared;
using Product = Pos.Shared.Product;
using WebSite.Admin;

namespace WebSite.Admin.import
{
    /// <summary>
    /// Importe les produits d'un site de type Snipcart
    /// </summary>
    public partial class ImportSnipCart : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {


            // Without a file the handler stops before loading any products, so the cache stays
            // empty.
            if (!FileUpload1.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.ERROR, "Fichier manquant");
                return;
            }

            // sauve l'information des produits
            foreach (var p in Product.FindAll(false).Where(p => !String.IsNullOrWhiteSpace(p.Code)))
                _productsExistingByCode[p.Code] = p;

            int countUpdated = 0;
            using (var fileStream = new System.IO.StreamReader(FileUpload1.FileContent))
            using (var reader = new JsonTextReader(fileStream))
            {
                var serializer = new JsonSerializer();
               // The whole upload must be a JSON array; Newtonsoft ignores by default any JSON
               // field not declared in SnipCartProduct.
               var products  = serializer.Deserialize<SnipCartProduct[]>(reader);

               // An empty upload deserializes to null, and the handler then returns without the
               // count message.
               if (products == null)
               {
                   return;
               }

                foreach (var item in products)
                {
                    // il faut un code obligatoirement
                    if (item.id == null)
                        continue;

                    // exist des variant book, magasine, revue
                    if (item.variants != null)
                    {
                        // Numbering starts at 1 and advances only for variants that have a format,
                        // so item "abc" with variants [format, no format, format] yields the codes
                        // "abc-1" and "abc-2".
                        int countVariant = 1;
                        foreach (var variant in item.variants)
                        {
                            if (variant.format == null)
                            {
                                continue;
                            }

                            // génère les attributs
                            var id = String.Format("{0}-{1}", item.id, countVariant);
                            countVariant++;

                            var p = GetProductByCode(id);

                            // The variant's format becomes a "Format" attribute, and the variant's
                            // own price string is converted with Util.StrToDecimal.
                            ImportProductHelper.AddAttrib(p, "Format", variant.format, true);
                            if (UpdateProduct(p, item, Util.StrToDecimal(variant.price)))
                                countUpdated++;
                        }
                    }
                    else
                    {
                        // on met un produit avec un variant
                        var p = GetProductByCode(item.id);
                        // Items without variants are passed price 0, which replaces any price the
                        // product already had.
                        if (UpdateProduct(p, item, 0))
                            countUpdated++;
                    }

                }

            }

            // Counts only products that were actually saved, whether new or changed.
            UserMessage.AddMessage(MsgCategory.INFO, String.Format("{0} produit sauvegardé", countUpdated));

        }

        /// <summary>
        /// Compares each imported field with the product and assigns only the values that differ,
        /// setting mustSave so an unchanged existing product is not written; returns true exactly
        /// when Save was called.
        /// </summary>
        static bool UpdateProduct(Product p, SnipCartProduct source, decimal price)
        {
            // A product with Id 0 has never been saved, so it is saved even if every field already
            // matches.
            bool mustSave = p.Id == 0;

            // Example: a stored price of 12.50 and an imported 12.50 leave mustSave untouched; an
            // imported 13 replaces the price and forces a save.
            if (p.Price != price)
            {
                p.Price = price;
                mustSave = true;
            }

            if (p.TitleFr != source.title)
            {
                p.TitleFr = source.title;
                mustSave = true;
            }

            if (p.DescriptionFr != source.description)
            {
                p.DescriptionFr = source.description;
                mustSave = true;
            }

            // la marque trouvée dans la source
            if (source.supplier != null)
            {
                var brand = ImportProductHelper.GetBrand(source.supplier);
                // A supplier that resolves to no brand leaves the current brand unchanged.
                if (brand != null)
                {
                    if (p.IdCategoryBrand != brand.Id) {
                        p.IdCategoryBrand = brand.Id;
                        mustSave = true;
                    }
                }

            }

            if (source.category != null)
            {
                var cat = ImportProductHelper.GetCategoryOrCreated(source.category, null);
                if (cat != null)
                {
                    if (p.IdCategoryDefault != cat.Id)
                    {
                        p.IdCategoryDefault = cat.Id;

                        // The category set is only created when it is absent; an existing
                        // IdCategories set is not modified when the default category changes.
                        if (p.IdCategories == null)
                            p.IdCategories = new HashSet<int> {cat.Id};

                        mustSave = true;
                    }

                }
            }



            // si une image et le produit n'a pas d'image
            if (source.image != null && p.PictureId == 0)
            {
                try
                {
                    // Images are read from a fixed App_Data folder; adding a trailing separator
                    // keeps the prefix check below from matching a sibling folder whose name
                    // starts the same way.
                    String imagesFolder = System.IO.Path.GetFullPath(HttpContext.Current.Server.MapPath("/App_Data/import/snipcart/images/"));
                    if (!imagesFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                        imagesFolder += System.IO.Path.DirectorySeparatorChar;

                    // Leading slashes are trimmed so Combine treats the image as relative,
                    // GetFullPath resolves any ".." segments, and a result outside the images
                    // folder throws.
                    String path = System.IO.Path.GetFullPath(System.IO.Path.Combine(imagesFolder, source.image.TrimStart('/', '\\')));
                    if (!path.StartsWith(imagesFolder, StringComparison.OrdinalIgnoreCase))
                        throw new ArgumentException("Chemin d'image invalide");

                    var idPicture = ImportProductHelper.AddImageToProductFromPath(p, path);
                    if (idPicture != 0)
                        mustSave = true;
                }
                catch (Exception ex)
                {
                    // Image errors are reported per item and do not stop the import, so the other
                    // changed fields are still saved.
                    UserMessage.AddMessage(MsgCategory.ERROR, ex.Message, "Erreur avec l'image " + source.image);
                }
            }


            if (mustSave)
            {
                p.Save(sqlConnection: null, transaction: null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the cached product for a code, or creates an unsaved product with that code and
        /// caches it, so a code seen twice in one upload updates the same object.
        /// </summary>
        private Product GetProductByCode(string code)
        {
            Product p;
            if (!_productsExistingByCode.TryGetValue(code, out p))
            {
                p = new Product(true);
                p.Code = code;
                _productsExistingByCode[code] = p;
            }

            return p;
        }

        /// <summary>
        /// Belongs to the page instance of the current request and is filled in cmdImport_Click
        /// before any lookup.
        /// </summary>
        private Dictionary<string, Product> _productsExistingByCode = new Dictionary<string, Product>();

        public class SnipCartProduct
        {
            public string id;
            public string title;
            public string image;
            public string description;
            public string notes;
            public string category;
            public string supplier;
            public string[] tags;
            public bool taxable;
            public SnipCartVariant[] variants;
            public SnipCartSeo seo;
        }

        public class SnipCartVariant
        {
            // magasine, revue, format electronique, json
            public string format;
            /// <summary>
            /// Stored as a string in the JSON and converted to a decimal only when imported.
            /// </summary>
            public string price;
            public bool hidden;
        }

        public class SnipCartSeo
        {
            public string title;
            public string description;
        }
    }
}
