/*
 * Imports products from a Shopify product CSV. Rows are matched to stored products by handle or
 * barcode and then narrowed by option values; products are created when nothing matches and
 * creation is enabled, and row images are attached. cmdUpload_Click builds an index of existing
 * products keyed by CodeRef and BarCode, reads the file with named headers and passes each row to
 * ImportProduct. Shopify variant rows leave the title, option names and sometimes the barcode
 * blank, so ImportProduct carries these values from row to row in instance fields. Rows must
 * therefore be processed in file order within one request. Each product that is created is added
 * to the index so that later rows can find it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.UI.WebControls;
using Oblelor;
using Oblelor.Database;
using LumenWorks.Framework.IO.Csv;
using Pos.Shared;
using WebSite.Admin;
using WebSite.Admin.import;

namespace WebSite.Admin.import
{
    public partial class ImportShopify : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Maps an identifier (a CodeRef or a BarCode) to every product that has it. A product can
        /// be listed under both keys, and one key can hold several variants. The default comparer
        /// makes the keys case-sensitive.
        /// </summary>
        private readonly Dictionary<string, List<Product>> _existingProducts = new Dictionary<string, List<Product>>();

        /// <summary>
        /// Called once per upload, before any row is read; the index is added to and never cleared.
        /// </summary>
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

        /// <summary>
        /// Blank identifiers are ignored, and a list is created the first time its key is seen.
        /// </summary>
        private void AddProductByIdentifier(Product product, string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
            {
                return;
            }
            List<Product> products;
            if (!_existingProducts.TryGetValue(identifier, out products))
            {
                _existingProducts[identifier] = products = new List<Product>();
            }
            products.Add(product);
        }

        /// <summary>
        /// Imports the uploaded Shopify CSV row by row and reports how many products were saved and
        /// how many were not.
        /// </summary>
        protected void cmdUpload_Click(object sender, EventArgs e)
        {
            if (!fileUploadProduct.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Erreur, "Pas de fichier...");
                return;
            }

            int productImported = 0;
            int productSkipped = 0;

            LoadExistingProducts();

            // The file is read as UTF-8 unless a byte-order mark says otherwise, and columns are
            // accessed by header name because hasHeaders is true.
            using (StreamReader sr = new StreamReader(fileUploadProduct.FileContent, System.Text.Encoding.UTF8, true))
            {
                using (CsvReader reader = new CachedCsvReader(sr, true))
                {
                    bool lastPublished = true;
                    while (reader.ReadNextRecord())
                    {
                        // The previous row's published value is passed to StrToBool with the row's
                        // own value, and the result becomes the new carried value, so published
                        // state follows from row to row. Rows that are unpublished are dropped
                        // unless chkImportUnpublished is checked; these rows are counted neither
                        // as imported nor as skipped.
                        bool bPublished = lastPublished = Util.StrToBool(reader["Published"], lastPublished);
                        if (!bPublished && !chkImportUnpublished.Checked)
                        {
                            continue;
                        }
                        // A false result, such as a row matching no product while creation is
                        // disabled, counts as skipped.
                        if (ImportProduct(reader))
                        {
                            productImported++;
                        }
                        else
                        {
                            productSkipped++;
                        }
                    }
                    UserMessage.AddMessage(MsgCategory.Message, string.Format("{0} produit(s) sauvegardé. {1} produit(s) non importé", productImported, productSkipped));
                }
            }
        }

        // Handle,Title,Body (HTML),Vendor,Type,Tags,Published,Option1 Name,Option1 Value,
        // Option2 Name,Option2 Value,Option3 Name,Option3 Value,Variant SKU,Variant Grams,
        // Variant Inventory Tracker,Variant Inventory Qty,Variant Inventory Policy,
        // Variant Fulfillment Service,Variant Price,Variant Compare At Price,Variant Requires Shipping,
        // Variant Taxable,Variant Barcode,Image Src,Image Alt Text,Gift Card,SEO Title,SEO Description,
        // Google Shopping / Google Product Category,Google Shopping / Gender,
        // Google Shopping / Age Group,Google Shopping / MPN,Google Shopping / AdWords Grouping,
        // Google Shopping / AdWords Labels,Google Shopping / Condition,Google Shopping / Custom Product,
        // Google Shopping / Custom Label 0,Google Shopping / Custom Label 1,
        // Google Shopping / Custom Label 2,Google Shopping / Custom Label 3,
        // Google Shopping / Custom Label 4,Variant Image,Variant Weight Unit,Variant Tax Code,
        // Variant Country of Origin,Variant HS Code,Cost per item,Status
        private Product _lastProduct;

        /// <summary>
        /// Option names from the previous row, reused when a variant row gives an option value
        /// without a name.
        /// </summary>
        private string _lastProductOption1;

        private string _lastProductOption2;
        private string _lastProductOption3;

        /// <summary>
        /// Barcode carried from the previous row of the same product, used for lookup when a
        /// variant row has none.
        /// </summary>
        private string _lastBarcode;

        /// <summary>
        /// Handle of the latest product created in this upload. The image step compares against it
        /// to choose between chkAddPhotos and chkUpdatePhotos.
        /// </summary>
        private string _handleLastProductCreated;

        /// <summary>
        /// Imports one CSV row and returns true when a product was created or a product was saved
        /// after receiving an image. It first finds candidates by handle, falling back to barcode,
        /// and narrows them by up to three option attributes. It then creates a product when none
        /// remain and finally attaches the row's image to every remaining candidate.
        /// </summary>
        private bool ImportProduct(CsvReader reader)
        {
            string handle = reader["Handle"];
            // Util.NumberOnly is applied to the barcode before it is used as a lookup key.
            string barcode = Util.NumberOnly(reader["Variant Barcode"]);

            string title = reader["Title"];

            // Titre peut être vide si plusieurs SKU: http://www.shopifyanatomy.com/wp-content/uploads/2015/02/shopify-table.png
            string body = reader["Body (HTML)"];
            // A title marks the first row of a product, so the carried product and barcode are
            // dropped; blank-title rows are variants of the product before.
            if (string.IsNullOrWhiteSpace(title))
            {
                title = null;
            }
            else
            {
                _lastProduct = null;
                _lastBarcode = null;
            }
            // An empty body becomes null, so that the ?? fallback below takes the previous
            // product's description.
            if (body.Length == 0)
            {
                body = null;
            }

            List<Product> existing;
            // The handle is looked up in an index keyed by CodeRef and BarCode; existing stays
            // null when nothing matches.
            _existingProducts.TryGetValue(handle, out existing);

            if (existing == null)
            {
                // Only when the handle finds nothing is the barcode tried, falling back to the one
                // carried from the previous row. A barcode found here is remembered for the next
                // row.
                if (string.IsNullOrEmpty(barcode))
                {
                    barcode = _lastBarcode;
                }
                if (!string.IsNullOrEmpty(barcode))
                {
                    _lastBarcode = barcode;
                    _existingProducts.TryGetValue(barcode, out existing);
                }
            }

            string option1Name = reader["Option1 Name"];
            string option1Value = reader["Option1 Value"];
            // Shopify writes "Default Title" for a product without variants, and it is handled as
            // an empty value.
            if (option1Value == "Default Title")
            {
                option1Value = string.Empty;
            }
            // A variant row (blank title) that has an option value but no option name takes the
            // name from the previous row.
            if (option1Name == string.Empty && option1Value != string.Empty && title == null)
            {
                option1Name = _lastProductOption1;
            }
            Tuple<Attribut, AttributValue> option1 = ImportProductHelper.GetAttrib(option1Name, option1Value);
            if (option1 != null)
            {
                // Candidates are kept only if that attribute value is set on them. For example, a
                // handle matching sizes S, M and L with Option1 Size=M leaves one product, while a
                // null list stays null.
                existing = existing == null
                               ? null
                               : (from pro in existing
                                   where pro.IsAttributSet(option1.Item1.Id, option1.Item2.Id)
                                   select pro).ToList();
            }

            string option2Name = reader["Option2 Name"];
            string option2Value = reader["Option2 Value"];
            if (option2Name == string.Empty && option2Value != string.Empty && title == null)
            {
                option2Name = _lastProductOption2;
            }
            Tuple<Attribut, AttributValue> option2 = ImportProductHelper.GetAttrib(option2Name, option2Value);
            if (option2 != null)
            {
                existing = existing == null
                               ? null
                               : (from pro in existing
                                   where pro.IsAttributSet(option2.Item1.Id, option2.Item2.Id)
                                   select pro).ToList();
            }

            string option3Name = reader["Option3 Name"];
            string option3Value = reader["Option3 Value"];
            if (option3Name == string.Empty && option3Value != string.Empty && title == null)
            {
                option3Name = _lastProductOption3;
            }
            Tuple<Attribut, AttributValue> option3 = ImportProductHelper.GetAttrib(option3Name, option3Value);
            if (option3 != null)
            {
                existing = existing == null
                               ? null
                               : (from pro in existing
                                   where pro.IsAttributSet(option3.Item1.Id, option3.Item2.Id)
                                   select pro).ToList();
            }

            // The names are stored even when empty, so a blank name carries forward only one row
            // unless filled in again.
            _lastProductOption1 = option1Name;
            _lastProductOption2 = option2Name;
            _lastProductOption3 = option3Name;
            bool bProductSaved = false;
            // No candidate survived the lookup and the filters, so the row describes a product not
            // yet stored.
            if (existing == null || existing.Count == 0)
            {
                // With creation disabled, an unmatched row is not imported and counts as skipped.
                if (!chkCreateProduct.Checked)
                {
                    return false;
                }
                Product product;
                // A row whose handle matches the last product handled here starts from a clone of
                // it with Id reset to 0, so the variant gets its own record while sharing the
                // other field values. Any other row starts from a fresh Product.
                if (_lastProduct == null || _lastProduct.CodeRef != handle)
                {
                    product = new Product(true);
                }
                else
                {
                    product = Util.Clone(_lastProduct);
                    product.Id = 0;
                }

                product.CodeRef = handle;

                // A blank title or body falls back to the previous product's English text, and the
                // same text is written to both languages.
                product.TitleEn = product.TitleFr = title ?? _lastProduct?.TitleEn;
                product.DescriptionEn = product.DescriptionFr = body ?? _lastProduct?.DescriptionEn;
                product.Barcodes = barcode;

                if (option1 != null)
                {
                    product.AttributSet(option1.Item1.Id, option1.Item2.Id);
                }
                if (option2 != null)
                {
                    product.AttributSet(option2.Item1.Id, option2.Item2.Id);
                }
                if (option3 != null)
                {
                    product.AttributSet(option3.Item1.Id, option3.Item2.Id);
                }

                // The price and the material cost come from the variant row.
                product.Price = Util.StrToDecimal(reader["Variant Price"]);
                product.CostMaterial = Util.StrToDecimal(reader["Cost per item"]);
                
                // Product Brand
                product.IdCategoryBrand = ImportProductHelper.GetBrand(reader["Vendor"])?.Id ?? 0;

                // Predefine Category
                // Shopify don't support multi category list
                // ALTERNATIVE:
                // Tags: smaller categories
                // Custom Product Type: Larger categories

                string sCatCustom = "Custom Product Type";
                string sCat = null;
                // "Custom Product Type" is optional, so the header list is checked before the
                // column is read.
                if (reader.GetFieldHeaders().Contains(sCatCustom))
                {
                    sCat = reader[sCatCustom];
                }

                string sTags = reader["Tags"];
                if (!string.IsNullOrWhiteSpace(sTags))
                {
                    // Tags = smaller category, main category = Category Shopify
                    foreach (string sTag in UtilText.SplitByComma(sTags))
                    {
                        int idTag;
                        if (sCat != null)
                        {
                            idTag = ImportProductHelper.GetCategoryOrCreated(sCat, sTag).Id;
                        }
                        else
                        {
                            idTag = ImportProductHelper.GetCategoryOrCreated(sTag, null).Id;
                        }
                        if (product.IdCategoryDefault == 0)
                        {
                            product.IdCategoryDefault = idTag;
                        }
                        product.IdCategories.Add(idTag);
                    }
                }
                else
                {
                    // Without tags, the product gets a single category from the custom type, and
                    // sCat may be null here.
                    product.IdCategoryDefault = ImportProductHelper.GetCategoryOrCreated(sCat, null).Id;
                    product.IdCategories.Add(product.IdCategoryDefault);
                }

                decimal qty = Util.StrToDecimal(reader["Variant Inventory Qty"]);
                if (qty > 0)
                {
                    // The inventory quantity is written only when positive, and only for store 1.
                    product.GetInventoryForStore(1).Qty = qty;
                }

                if (!Util.StrToBool(reader["Variant Taxable"]))
                {
                    // A product that is not taxable gets tax code 'Z'.
                    product.TaxCode = 'Z';
                }

                // The handle is recorded before Save while Id is still 0, marking this handle as
                // newly created for the image step.
                if (product.Id == 0)
                {
                    _handleLastProductCreated = handle;
                }

                product.Save();

                // Adding the new product to the index lets later rows with the same handle or
                // barcode match it instead of creating another product.
                AddProductToExistingProduct(product);

                _lastProduct = product;

                // The new product joins the candidate list, so the image step below also runs for
                // it.
                if (existing == null)
                {
                    existing = new List<Product>();
                }
                existing.Add(product);
                bProductSaved = true;
            }

            // Product image
            if (existing.Count > 0)
            {
                // ReSharper disable once PossibleNullReferenceException
                bool bNewProduct = _handleLastProductCreated == handle;
                // A row belonging to the product just created uses chkAddPhotos, and any other
                // match uses chkUpdatePhotos.
                bool bAddPhoto = (bNewProduct && chkAddPhotos.Checked) ||
                                 (!bNewProduct && chkUpdatePhotos.Checked);
                if (bAddPhoto)
                {
                string sImageUrl = reader["Image Src"];
                if (!string.IsNullOrWhiteSpace(sImageUrl))
                {
                    try
                    {
                        // The image is added once through AddImageToProduct for the first
                        // candidate, and the returned photo id is then linked to the other
                        // candidates with AddPicture. A result of 0 stops the loop before any
                        // candidate is saved.
                        int idPhoto = 0;
                        foreach (Product pro in existing)
                        {
                            if (idPhoto > 0)
                            {
                                pro.AddPicture(idPhoto);
                            }
                            else
                            {
                                idPhoto = ImportProductHelper.AddImageToProduct(pro, sImageUrl);
                                if (idPhoto == 0)
                                {
                                    break;
                                }
                            }
                            // Each candidate that received the picture is saved, and this also
                            // makes the row count as imported.
                            pro.Save();
                            bProductSaved = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error message includes the image URL and the current
                        // ServicePointManager.SecurityProtocol value.
                        UserMessage.AddMessage(MsgCategory.Erreur, ex.Message + sImageUrl,
                                               string.Format("Erreur d'importation d'image pour {0}. {1}", handle,
                                                             ServicePointManager.SecurityProtocol));
                    }
                }
                }
            }

            // Rows that only matched existing products and added no image return false.
            return bProductSaved;
        }
    }
}
