using System;
using System.Collections.Generic;
using System.Linq;
using Oblelor;
using Pos.Shared;

namespace WebSite.Admin
{
    /// <summary>What the product imports read from a cell: a code told from a barcode, a unit.</summary>
    public static class ImportProductHelper
    {
        /// <summary>A product's code and barcode.</summary>
        public class CodeBarcode
        {
            public string Code { get; set; }
            public string Barcode { get; set; }
        }

        /// <summary>A barcode: 8 digits (EAN-8) or 11 to 14 (UPC, EAN-13, GTIN-14).</summary>
        private static bool IsBarcode(string text) => text.All(char.IsDigit) && (text.Length == 8 || text.Length >= 11 && text.Length <= 14);

        /// <summary>
        /// The two values, written in either column, told apart: the first that reads as a barcode is
        /// the barcode, the other one the code; when both or neither read as a barcode, they stay as given.
        /// </summary>
        public static CodeBarcode UnmixedCodeBarcode(string code, string barcode)
        {
            code = string.IsNullOrWhiteSpace(code) ? null : code.Trim();
            barcode = string.IsNullOrWhiteSpace(barcode) ? null : barcode.Trim();
            var codeIsBarcode = code != null && IsBarcode(code);
            var barcodeIsBarcode = barcode != null && IsBarcode(barcode);
            if (codeIsBarcode && !barcodeIsBarcode)
            {
                return new CodeBarcode { Code = barcode, Barcode = code };
            }
            return new CodeBarcode { Code = code, Barcode = barcode };
        }

        /// <summary>The category of that title (created when missing), or, with a sub-category name, that sub-category under it; the root category for a blank name.</summary>
        public static Category GetCategoryOrCreated(string name, string subCategoryName = null)
        {
            var id = ImportCategoryHelper.GetCategory(name, CategoryType.Category);
            id = ImportCategoryHelper.GetCategory(subCategoryName, CategoryType.Category, null, id);
            return GlobalDb.DefaultNotNull.Categories.Get(id == 0 ? Oblelor.Database.DatabaseCategory.IdRoot : id);
        }

        /// <summary>The brand of that name (created when missing); null for a blank name.</summary>
        public static Category GetBrand(string name)
        {
            var id = ImportCategoryHelper.GetCategory(name, CategoryType.Brand);
            return id == 0 ? null : GlobalDb.DefaultNotNull.Categories.Get(id);
        }

        /// <summary>Reads the categories and brands again at the next lookup (another import may have changed them).</summary>
        public static void ResetCache() => ImportCategoryHelper.Reset(false);

        /// <summary>The one value told as a barcode or a code (UnmixedCodeBarcode(code, null)).</summary>
        public static CodeBarcode UnmixedCodeBarcode(string code) => UnmixedCodeBarcode(code, null);

        /// <summary>
        /// Makes the total stock of the products (one code's) at the store the quantity: the first
        /// product takes the difference. Returns the products changed (to save).
        /// </summary>
        public static IEnumerable<Product> SetTotalInventory(List<Product> products, int qty, int idStore)
        {
            var difference = qty - products.Sum(p => p.GetInventoryForStore(idStore).Qty);
            if (difference == 0 || products.Count == 0)
            {
                return new Product[0];
            }
            products[0].GetInventoryForStore(idStore).Qty += difference;
            return new[] { products[0] };
        }

        /// <summary>
        /// The attribute of that name and its value of that title (any case), created when missing
        /// (through Oblelor.Import.ImportHelper), or with existingOnly null when either is missing;
        /// null for a blank name or value.
        /// </summary>
        public static Tuple<Attribut, AttributValue> GetAttrib(string name, string value, bool existingOnly = false)
        {
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            var db = GlobalDb.DefaultNotNull;
            var attribut = db.Attributs.Find().FirstOrDefault(a => string.Equals(a.NameFr?.Trim(), name.Trim(), StringComparison.CurrentCultureIgnoreCase));
            var attributValue = attribut?.Values.FirstOrDefault(v => string.Equals(v.TitleFr, value.Trim(), StringComparison.CurrentCultureIgnoreCase));
            if (attributValue == null && !existingOnly)
            {
                // The helper adds the attribute and its value where missing as it sets them on a product.
                var scratch = new Product();
                var helper = new Oblelor.Import.ImportHelper(db);
                helper.SetAttribut(scratch, name, value);
                attribut = db.Attributs.Get(helper.GetAttributId(name));
                var idValue = scratch.AttributeValues[attribut.Id].First();
                attributValue = attribut.Values.First(v => v.Id == idValue);
            }
            return attributValue == null ? null : Tuple.Create(attribut, attributValue);
        }

        /// <summary>Downloads the image of the URL and adds it to the product's pictures; returns its id.</summary>
        public static int AddImageToProduct(Product product, string url)
        {
            using (var client = new System.Net.WebClient())
            {
                var id = global::WebSite.ImageUpload.UploadImage(client.DownloadData(url));
                product.AddPicture(id);
                return id;
            }
        }

        /// <summary>
        /// Gives the product the value of the attribute of that name (through Oblelor.Import.ImportHelper,
        /// which adds the attribute and the value when missing); a new attribute is a matrix one when isMatrix.
        /// </summary>
        public static void AddAttrib(Product product, string name, string value, bool isMatrix)
        {
            var helper = new Oblelor.Import.ImportHelper(GlobalDb.DefaultNotNull);
            var existed = helper.GetAttribut(name) != null;
            helper.SetAttribut(product, name, value);
            var attribut = helper.GetAttribut(name);
            if (!existed && attribut != null && attribut.IsMatrix != isMatrix)
            {
                attribut.IsMatrix = isMatrix;
                GlobalDb.DefaultNotNull.Attributs.Upsert(attribut);
            }
        }

        /// <summary>Adds the image file to the product's pictures; returns its id.</summary>
        public static int AddImageToProductFromPath(Product product, string path)
        {
            var id = global::WebSite.ImageUpload.UploadImage(System.IO.File.ReadAllBytes(path));
            product.AddPicture(id);
            return id;
        }

        /// <summary>The unit a text names: kg, g, or units ("un", "unité"); Unknown for any other.</summary>
        public static BulkUnit ParseUnit(string text)
        {
            switch (Util.StripAccent(text ?? "").Trim().TrimEnd('.').ToLowerInvariant())
            {
                case "kg":
                case "kgs":
                case "kilo":
                case "kilos":
                case "kilogramme":
                case "kilogrammes":
                case "kilogram":
                    return BulkUnit.Kilogram;
                case "g":
                case "gr":
                case "grs":
                case "gramme":
                case "grammes":
                case "gram":
                case "grams":
                    return BulkUnit.Gram;
                case "un":
                case "u":
                case "unit":
                case "units":
                case "unite":
                case "unites":
                    return BulkUnit.Quantity;
                default:
                    return BulkUnit.Unknown;
            }
        }
    }
}
