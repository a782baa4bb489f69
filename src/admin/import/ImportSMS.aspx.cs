/*
 * Imports three CSV report exports into the product catalogue: a price list by sub-department that
 * creates products, an inventory valuation that sets stock, and a price list by supplier that
 * links products to supplier categories. Each click handler first loads every existing product
 * into a lookup keyed by CodeOrBarcode. It then skips rows until the report's title row appears
 * and hands each later row to a per-row method. Those methods share page fields: the lookup, the
 * current category id set by header rows, and the counters reported in the final message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Oblelor;
using Oblelor.Database;
using LumenWorks.Framework.IO.Csv;
using Pos.Shared;
using StringComparer = System.StringComparer;

namespace WebSite.Admin.import
{
    public partial class ImportSMS : System.Web.UI.Page
    {
        #region Product
        /// <summary>
        /// Rows whose first cell is one of these labels are report sub-headers, not product codes.
        /// </summary>
        private readonly HashSet<string> _productCodeToIgnore = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase) { "Sous-dépt.:", "Niv.prix--:" };

        protected void Page_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Must run before any per-row method, since all three read _productsLookupByCode. Products
        /// with a blank key are left out, and products saved during the import are not added to it.
        /// </summary>
        private void InitProductAlreadyImported()
        {
            // The lookup key is CodeOrBarcode, the same key the inventory and supplier imports use
            // to find products.
            _productsLookupByCode = (from p in Product.FindAll()
                                     where (!string.IsNullOrWhiteSpace(p.CodeOrBarcode))
                                     select p).ToLookup(p => p.CodeOrBarcode, p => p);

        }
        /// <summary>
        /// A lookup returns an empty sequence for an unknown key, so ImportInventory and
        /// ImportSupplier can index it without checking Contains first.
        /// </summary>
        ILookup<string, Product> _productsLookupByCode;
        protected void cmdImportProducts_Click(object sender, EventArgs e)
        {
            if (!FileUploadProduct.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Erreur, "Pas de fichier...");
                return;
            }
            try
            {
                // The category helper is reset before any sub-department row calls GetCategory.
                ImportCategoryHelper.Reset(true);
                InitProductAlreadyImported();

                // Stays false until the title row is seen, and decides between the error message
                // and the counts message at the end.
                bool bUneFois = false;

                // The system ANSI code page is the default, but a byte-order mark in the file
                // overrides it because detection is on.
                using (StreamReader sr = new StreamReader(FileUploadProduct.FileContent, Encoding.Default, true))
                {

                    // Headers are off, so every cell is read by column index.
                    using (CsvReader reader = new CachedCsvReader(sr, false))
                    {
                        while (reader.ReadNextRecord())
                        {
                            var col0 = reader[0];

                            // Blank rows are skipped before the title check, so they never reach
                            // ImportProduct.
                            if (string.IsNullOrWhiteSpace(col0))
                            {
                                continue;
                            }

                            // Every row before the title line is skipped; an error is shown if the
                            // title never appears.
                            if (!bUneFois)
                            {
                                if (col0 == "Liste de prix avec coût par sous-département")
                                {
                                    bUneFois = true;
                                    continue;
                                }
                                continue;
                            }
                            // A sub-department row sets the category used for every product row
                            // that follows, until the next such row.
                            if (col0.StartsWith("Sousdépt:") || col0.StartsWith("Sous-dépt.:"))
                            {
                                // The category name is in column 2; a blank name keeps the
                                // previous category.
                                string sCategory = reader[2];
                                if (!string.IsNullOrWhiteSpace(sCategory))
                                {
                                    _idCat = ImportCategoryHelper.GetCategory(sCategory, CategoryType.Produit);
                                }
                            }
                            else
                            {
                                // Any other row is treated as a product; ImportProduct drops the
                                // sub-header labels listed in _productCodeToIgnore.
                                ImportProduct(reader);
                            }
                        }
                        if (!bUneFois)
                        {
                            UserMessage.AddMessage(MsgCategory.Erreur, "Le fichier doit contenir la ligne <br>Liste de prix avec coût par sous-département");
                        }
                        else
                        {
                            UserMessage.AddMessage(MsgCategory.Message, string.Format("Nouveau produit: {0}. Existant: {1}", _iImported, _iExisting));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception from any row ends the whole import with only its message shown;
                // rows saved before it stay saved.
                UserMessage.AddMessage(MsgCategory.Erreur, ex.Message);
            }
        }

        /// <summary>
        /// Column map: 0 code, 1 title, 8 by-weight flag, 9 price, 10 base price, 16 creation date,
        /// 19 base cost, 20 volume, 21 pack cost.
        /// </summary>
        private void ImportProduct(CsvReader reader)
        {
            string code = reader[0];

            if (!string.IsNullOrWhiteSpace(code))
            {
                // Spaces in codes become dashes, so "AB 12" is stored and looked up as "AB-12".
                code = code.Trim().Replace(" ", "-");
            }

            // Blank codes were already skipped by the caller, so this mostly filters the
            // sub-header labels.
            if (code == null || _productCodeToIgnore.Contains(code))
            {
                return;
            }
            // A known code is only counted; the existing product is not updated.
            if (_productsLookupByCode.Contains(code))
            {
                _iExisting++;
                return;
            }
            Product product = new Product(true);

            // The cleaned code goes through the helper, and the Code and Barcodes fields take its
            // two parts.
            var tupleCodeBarcode = ImportProductHelper.UnmixedCodeBarcode(code);

            product.Code = tupleCodeBarcode.Code;
            product.Barcodes = tupleCodeBarcode.Barcode;

            // A row with no title is dropped after the code has been checked, without being
            // counted.
            product.TitleFr = Util.LowerCaseName(reader[1]);
            if (string.IsNullOrWhiteSpace(product.TitleFr))
            {
                return;
            }


            product.DateCreated = Util.StrToDate(reader[16]);
            product.IdCategoryDefault = _idCat;

            decimal volume = Util.StrToDecimal(reader[20]);

            // Any non-blank text in column 8 marks the product as sold by weight.
            bool bByWeight = reader[8].Trim().Length > 0;

            Product productBase = null;
            // When a pack holds more than one unit, a base product for the single unit (kg or
            // unit) is saved first, because the pack product then points to it for restocking.
            if (volume > Decimal.One)
            {
                // Unit is set before cloning, so the base product and the pack product both carry
                // it.
                product.Unit = bByWeight ? BulkUnit.Kilogram : BulkUnit.Quantity;
                // secondary product (not recommended for sale, but with base unit like KG)
                productBase = Util.Clone(product);

                productBase.CostMaterial = Util.StrToDecimal(reader[19]);
                decimal pricebase = Util.StrToDecimal(reader[10]);

                // The base price is kept only when it is positive, not 100 and above cost;
                // otherwise the base product is disabled.
                if (pricebase > 0 && pricebase != 100 && pricebase > productBase.CostMaterial)
                {
                    productBase.Price = pricebase;
                }
                else
                {
                    // For example, a base price of 100 with a cost of 20 disables the base
                    // product, while a base price of 5 with a cost of 3 keeps 5 as its price.
                    productBase.Status = ProductStatus.Desactife;
                }

                productBase.Volume = volume;
                productBase.Save();

            }

            // The pack cost comes from column 21, not from column 19, which holds the base
            // product's cost.
            product.CostMaterial = Util.StrToDecimal(reader[21]);
            if (productBase != null)
            {
                // Restocking the pack moves volume units into the base product, e.g. a volume of
                // 12 moves 12 units per pack.
                product.ReInventoryIdProduct = productBase.Id;
                product.ReInventoryQty = volume;
                // The pack itself counts as one unit; its volume moves to ReInventoryQty.
                product.Volume = Decimal.One;
            }

            product.Price = Util.StrToDecimal(reader[9]);

            if (bByWeight)
            {
                product.SaleByWeight = true;
            }

            product.Save();

            // Only the pack or single product is counted; a base product saved above adds nothing
            // to the counter.
            _iImported++;
        }

        private int _iImported = 0;
        private int _iExisting = 0;
        /// <summary>
        /// Only the inventory import increments this.
        /// </summary>
        private int _iNotFound = 0;
        /// <summary>
        /// Stays 0 until a sub-department or supplier row sets it, and then carries over from row
        /// to row.
        /// </summary>
        private int _idCat;

        #endregion

        #region Inventaire
        /// <summary>
        /// Unlike the other two handlers, this one has no try/catch, so an exception leaves the
        /// handler without a user message.
        /// </summary>
        protected void cmdImportInventory_Click(object sender, EventArgs e)
        {
            if (!FileUploadInventory.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Erreur, "Pas de fichier...");
                return;
            }

            ImportCategoryHelper.Reset(true);
            InitProductAlreadyImported();

            bool bUneFois = false;

            using (StreamReader sr = new StreamReader(FileUploadInventory.FileContent, Encoding.Default, true))
            {

                using (CsvReader reader = new CachedCsvReader(sr, false))
                {
                    while (reader.ReadNextRecord())
                    {
                        // Blank rows are not skipped here; after the title they reach
                        // ImportInventory, where an empty code matches nothing and is counted as
                        // not found.
                        var col0 = reader[0];
                        if (!bUneFois)
                        {
                            if (col0 == "Valeur d'inventaire")
                            {
                                bUneFois = true;
                                continue;
                            }
                            continue;
                        }

                        // Every row after the title row, including subtotal rows, is handled as an
                        // inventory line.
                        ImportInventory(reader);
                    }

                }
            }
            if (!bUneFois)
            {
                UserMessage.AddMessage(MsgCategory.Erreur, "Le fichier doit contenir la ligne <br>Valeur d'inventaire");
            }
            else
            {
                UserMessage.AddMessage(MsgCategory.Message, string.Format("Inventaire importé: {0}. pas de changement: {1}, Produits non trouvé: {2}", _iImported, _iExisting, _iNotFound));
            }
        }

        /// <summary>
        /// Column map: 0 code, 6 volume, 7 quantity.
        /// </summary>
        private void ImportInventory(CsvReader reader)
        {
            string code = reader[0];
            if (!string.IsNullOrWhiteSpace(code))
            {
                code = code.Trim().Replace(" ", "-");
            }
            // One code can map to several products, and all of them share the stock computed
            // below.
            List<Product> products = _productsLookupByCode[code].ToList();

            if (products.Count == 0)
            {
                _iNotFound++;
                return;
            }


            decimal qty = Util.StrToDecimal(reader[7]);
            // Negative stock is taken as zero.
            if (qty < 0)
                qty = 0;
            decimal volume = Util.ToDecimal(reader[6]);


            // Stock is quantity times volume, rounded; e.g. 3 × 2.5 gives 7.5, which rounds to 8
            // (banker's rounding), and products sold by weight get 7500 (grams).
            decimal inv = qty * volume;
            if (products.Any((p) => p.SaleByWeight))
            {
                // Convert KG to Gram
                inv = inv * 1000;
            }

            // Stock is written to the store named in the current settings.
            int idStore = Settings.Current.IdStore;
            // The helper returns the products to save; only those are saved and counted, so
            // _iImported counts products, not rows.
            IEnumerable<Product> modifiedPOs = ImportProductHelper.SetTotalInventory(products, (int)Math.Round(inv), idStore);

            foreach (Product modifiedPO in modifiedPOs)
            {
                modifiedPO.Save();

                _iImported++;
            }
        }
        #endregion
        #region Supplier

        protected void cmdImportSupplier_Click(object sender, EventArgs e)
        {
            if (!FileUploadSupplier.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Erreur, "Pas de fichier...");
                return;
            }
            try
            {
                ImportCategoryHelper.Reset(true);
                InitProductAlreadyImported();

                bool bUneFois = false;

                using (StreamReader sr = new StreamReader(FileUploadSupplier.FileContent, Encoding.Default, true))
                {

                    using (CsvReader reader = new CachedCsvReader(sr, false))
                    {
                        // Unlike the product import, blank rows are passed on here and skipped
                        // inside ImportSupplier.
                        while (reader.ReadNextRecord())
                        {
                            // This report puts its title in column 1, while the other two reports
                            // put it in column 0.
                            var col1 = reader[1];
                            if (!bUneFois)
                            {
                                if (col1 == "Liste de prix par fournisseur")
                                {
                                    bUneFois = true;
                                    continue;
                                }
                                continue;
                            }

                            ImportSupplier(reader);
                        }

                        if (!bUneFois)
                        {
                            UserMessage.AddMessage(MsgCategory.Erreur, "Le fichier doit contenir la ligne <br>Liste de prix par fournisseur");
                        }
                        else
                        {
                            UserMessage.AddMessage(MsgCategory.Message, string.Format("Nouveau produit: {0}. Existant: {1}", _iImported, _iExisting));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                UserMessage.AddMessage(MsgCategory.Erreur, ex.Message);
            }

        }

        private void ImportSupplier(CsvReader reader)
        {
            string col0 = reader[0];
            if (string.IsNullOrWhiteSpace(col0))
            {
                return;
            }
            // A supplier row sets the supplier category for the product rows that follow it.
            if (col0.StartsWith("Fourn.:"))
            {
                // The supplier name is in column 2; a blank name keeps the previous supplier
                // category.
                string sCategory = reader[2];
                if (!string.IsNullOrWhiteSpace(sCategory))
                {
                    _idCat = ImportCategoryHelper.GetCategory(sCategory, CategoryType.Fournisseur);
                }
            }
            else
            {
                string code = reader[0];

                if (!string.IsNullOrWhiteSpace(code))
                {
                    code = code.Trim().Replace(" ", "-");
                }

                if (code == null)
                {
                    return;
                }
                // A code not in the lookup makes this loop run zero times, so the row is ignored
                // without changing any counter.
                foreach (Product product in _productsLookupByCode[code])
                {
                    if (product.IdCategorySuppliers == null || !product.IdCategorySuppliers.Contains(_idCat))
                    {
                        // The supplier is added to the product's suppliers, so a product listed
                        // under several suppliers keeps each of them.
                        (product.IdCategorySuppliers ?? (product.IdCategorySuppliers = new HashSet<int>())).Add(_idCat);
                        product.Save();
                        // This counts supplier links added, although the final message labels it
                        // as new products.
                        _iImported++;
                    }
                    else
                    {
                        // A product that already lists this supplier is only counted and not saved
                        // again.
                        _iExisting++;
                    }
                }



            }
        }
        #endregion
    }
}
