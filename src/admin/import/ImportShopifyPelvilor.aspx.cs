/*
 * Updates existing products from a Shopify product CSV export; rows are matched to products and no
 * products are created. Products are indexed by CodeRef and BarCode in _existingProducts. Each
 * published row is matched by handle, then by barcode, and narrowed by its variant options. The
 * first match gets brand, categories from tags and a Format attribute, and every match gets the
 * picture. Variant rows that leave title, barcode or option names blank reuse those of earlier
 * rows through the _last fields, so rows must be read in file order.
 */
using Oblelor;
using LumenWorks.Framework.IO.Csv;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace WebSite.Admin.import
{
    public partial class ImportShopifyPelvilor : System.Web.UI.Page
    {
        private Attribut _attribFormat;
        /// <summary>
        /// Each access builds a new ImportHelper on GlobalDb.DefaultNotNull.
        /// </summary>
        private Oblelor.Import.ImportHelper ImportHelper
        {
            get
            {
                return new Oblelor.Import.ImportHelper(GlobalDb.DefaultNotNull);
            }
        }

        /// <summary>
        /// Barcodes of rows that matched a product; because it is a set, the reported count is of
        /// distinct barcodes.
        /// </summary>
        private HashSet<string> _productUpdated = new HashSet<string>();
        /// <summary>
        /// Maps each barcode to the title of a row with no match; only the first title for each
        /// barcode is kept.
        /// </summary>
        private Dictionary<string, string> _productNotFoundByBarCodes = new Dictionary<string, string>();


        /// <summary>
        /// Identifier to products. A product is listed under both its CodeRef and its BarCode, and
        /// no list holds the same product twice.
        /// </summary>
        private readonly Dictionary<string, List<Product>> _existingProducts = new Dictionary<string, List<Product>>();
        private Product _lastProduct;
        private string _lastProductOption1;
        private string _lastProductOption2;
        private string _lastProductOption3;
        private string _lastBarcode;


        protected void Page_Load(object sender, EventArgs e)
        {
        }

        private void LoadExistingProducts()
        {
            foreach (Product product in Product.FindAll())
            {
                AddProductToExistingProduct(product);
            }
        }

        private void AddProductToExistingProduct(Product product)
        {
            AddProductByIdentifier(product, product.CodeRef);
            AddProductByIdentifier(product, product.BarCode);
        }

        private void AddProductByIdentifier(Product product, string identifier)
        {
            if (!string.IsNullOrWhiteSpace(identifier))
            {
                if (!_existingProducts.TryGetValue(identifier, out var products))
                {
                    _existingProducts[identifier] = products = new List<Product>();

                }
                if (!products.Contains(product))
                {
                    products.Add(product);
                }
            }
        }

        protected void cmdUpload_Click(object sender, EventArgs e)
        {
            if (!fileUploadProduct.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Warning, "Pas de fichier...");
                return;
            }
            // The Format attribute must exist before any row is read; its id is used to store
            // every row's Type value.
            _attribFormat = ImportHelper.GetAttribut("Format");
            if (_attribFormat == null)
            {
                UserMessage.AddMessage(MsgCategory.Warning, "Attribut Format non trouvé");
                return;
            }
            LoadExistingProducts();

            // The UTF-8 reader detects a byte order mark, and CachedCsvReader treats the first
            // line as field headers, which are read by name below.
            using (StreamReader dr = new StreamReader(fileUploadProduct.FileContent, Encoding.UTF8, true))
            using (var reader = new LumenWorks.Framework.IO.Csv.CachedCsvReader(dr, true))
            {
                bool published = true;
                while (reader.ReadNextRecord())
                {
                    // If published empty publish if prev was publish.
                    bool wasPublished = published = Util.StrToBool(reader["Published"], published);
                    if (wasPublished)
                    {
                        ImportProduct(reader);
                    }
                }
                UserMessage.AddMessage(MsgCategory.Info, $"{_productUpdated.Count} produit(s) sauvegardé. {_productNotFoundByBarCodes.Count} produit(s) non importé");
                if (_productNotFoundByBarCodes.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in _productNotFoundByBarCodes)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append("<br>");
                        }
                        sb.AppendLine(item.Key + " " + item.Value);
                    }
                    UserMessage.AddMessage(MsgCategory.Warning, sb.ToString());
                }
            }
        }

        private void ImportProduct(CsvReader reader)
        {

            string handle = reader["Handle"];

            // Only the digits of the variant barcode are kept.
            string barCode = Util.NumberOnly(reader["Variant Barcode"]);

            string title = reader["Title"];
            string description = reader["Body (HTML)"];

            // A row with a title starts a new product, so the carried-over product and barcode are
            // cleared; a blank title marks a variant row of the previous product.
            if (!string.IsNullOrWhiteSpace(title))
            {
                _lastProduct = null;
                _lastBarcode = null;
            }
            else
            {
                title = null;
            }
            if (description.Length == 0)
            {
                description = null;
            }

            // Find matching existing product(s)
            _existingProducts.TryGetValue(handle, out List<Product> products);
            // When the handle matches no CodeRef or BarCode, the barcode is tried, falling back to
            // the last barcode seen for this product when the row has none.
            if (products == null)
            {
                if (string.IsNullOrEmpty(barCode))
                {
                    barCode = _lastBarcode ?? barCode;
                }
                if (!string.IsNullOrEmpty(barCode))
                {
                    _lastBarcode = barCode;
                    _existingProducts.TryGetValue(barCode, out products);
                }
            }
            // Get variant attribut
            string option1Name = reader["Option1 Name"];
            string option1Value = reader["Option1 Value"];
            // "Default Title" is treated as no option value.
            if (option1Value == "Default Title")
            {
                option1Value = string.Empty;
            }
            // An option value without a name takes the option name of the last imported product.
            // Each resolved option then keeps only products with that attribute value set.
            if (option1Name == string.Empty && (option1Value != string.Empty && _lastProduct != null))
            {
                option1Name = _lastProductOption1;
            }


            var option1 = ImportProductHelper.GetAttrib(option1Name, option1Value, true);
            if (option1 != null && products != null)
            {
                products = products.Where(pro => pro.IsAttributSet(option1.Item1.Id, option1.Item2.Id)).ToList();
            }
            string option2Name = reader["Option2 Name"];
            string Option2Value = reader["Option2 Value"];
            if (option2Name == string.Empty && Option2Value != string.Empty && _lastProduct != null)
            {
                option2Name = _lastProductOption2;
            }

            var option2 = ImportProductHelper.GetAttrib(option2Name, Option2Value, true);
            if (option2 != null && products != null)
            {
                products = products.Where(pro => pro.IsAttributSet(option2.Item1.Id, option2.Item2.Id)).ToList();
            }
            string option3Name = reader["Option3 Name"];
            string option3Value = reader["Option3 Value"];
            if (option3Name == string.Empty && option3Value != string.Empty && _lastProduct != null)
            {
                option3Name = _lastProductOption3;
            }

            var option3 = ImportProductHelper.GetAttrib(option3Name, option3Value, true);
            if (option3 != null && products != null)
            {
                products = products.Where(pro => pro.IsAttributSet(option3.Item1.Id, option3.Item2.Id)).ToList();
            }


            // A row with no match records its barcode with the row title (null on variant rows)
            // and leaves the state from the previous row unchanged.
            if (products == null || products.Count == 0)
            {

                if (!_productNotFoundByBarCodes.ContainsKey(barCode))
                {
                    _productNotFoundByBarCodes.Add(barCode, title);
                }
                return;
            }
            _productUpdated.Add(barCode);
            // Only the first match receives brand, categories and format.
            Product product = products[0];


            // Set fabricant
            Category brand = ImportProductHelper.GetBrand(reader["Vendor"]);
            if (brand != null)
            {
                product.IdCategoryBrand = brand.Id;
            }
            string customProductType = "Custom Product Type";
            // Set category
            string productType = null;
            // Custom Product Type is optional in the export. When present, each tag becomes a
            // category under that type; otherwise each tag becomes a category named after itself.
            if (reader.GetFieldHeaders().Contains(customProductType))
            {
                productType = reader[customProductType];
            }
            string tags = reader["Tags"];
            if (!string.IsNullOrWhiteSpace(tags))
            {
                foreach (string tag in UtilText.SplitByComma(tags))
                {
                    int idCategory;
                    if (productType != null)
                    {
                        idCategory = ImportProductHelper.GetCategoryOrCreated(productType, tag).Id;
                    }
                    else
                    {
                        idCategory = ImportProductHelper.GetCategoryOrCreated(tag, null).Id;
                    }

                    // A default category of 0 or 1 is replaced by the first tag's category. Each
                    // tag's category is added to IdCategoryDefaultComplete, and category 1 is
                    // removed from IdCategories.
                    if (product.IdCategoryDefault == 0 || product.IdCategoryDefault == 1)
                    {
                        product.IdCategoryDefault = idCategory;
                    }
                    product.IdCategoryDefaultComplete.Add(idCategory);
                    if (product.IdCategories.Contains(1))
                    {
                        product.IdCategories.Remove(1);
                    }
                }
            }

            // Set format
            string format = reader["Type"];
            if (!string.IsNullOrWhiteSpace(format))
            {
                ImportHelper.SetAttribut(product, this._attribFormat.Id, format);
            }


            string picture = reader["Image Src"];
            if (!string.IsNullOrWhiteSpace(picture))
            {
                try
                {
                    // Update image
                    // Si le parent a déjà une image, on prend celle la pour tous les produits du meme parent
                    int idPicture = 0;

                    // The first product uploads the image through AddImageToProduct, and the
                    // returned id is attached to the others without another download. An id of 0
                    // stops the loop, leaving later products without the picture.
                    foreach (Product p in products)
                    {
                        if (idPicture > 0)
                        {
                            p.AddPicture(idPicture);
                        }
                        else
                        {
                            idPicture = ImportProductHelper.AddImageToProduct(p, picture);
                            if (idPicture == 0)
                                break;
                        }
                        p.Save();
                    }
                }
                catch (Exception ex)
                {
                    // Image failures are reported and the row continues; the message includes the
                    // current ServicePointManager.SecurityProtocol.
                    UserMessage.AddMessage(MsgCategory.Warning, ex.Message + picture, $"Erreur d'importation d'image pour {handle}. {System.Net.ServicePointManager.SecurityProtocol}");
                }
            }
            // The product is saved and re-indexed, then becomes _lastProduct with this row's
            // option names for the variant rows that follow.
            product.Save();
            AddProductToExistingProduct(product);

            _lastProduct = product;
            _lastProductOption1 = option1Name;
            _lastProductOption2 = option2Name;
            _lastProductOption3 = option3Name;

            if (products == null)
            {
                products = new List<Product>();
            }

            if (!products.Contains(product))
            {
                products.Add(product);
            }
        }
    }
}
