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

        /// <summary>The category of that title (created when missing), or, with a sub-category name, that sub-category under it; null for a blank name.</summary>
        public static Category GetCategoryOrCreated(string name, string subCategoryName)
        {
            var id = ImportCategoryHelper.GetCategory(name, CategoryType.Category);
            id = ImportCategoryHelper.GetCategory(subCategoryName, CategoryType.Category, null, id);
            return id == 0 ? null : GlobalDb.DefaultNotNull.Categories.Get(id);
        }

        /// <summary>The brand of that name (created when missing); null for a blank name.</summary>
        public static Category GetBrand(string name)
        {
            var id = ImportCategoryHelper.GetCategory(name, CategoryType.Brand);
            return id == 0 ? null : GlobalDb.DefaultNotNull.Categories.Get(id);
        }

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
                    return BulkUnit.Units;
                default:
                    return BulkUnit.Unknown;
            }
        }
    }
}
