/*
 * Imports customers and products from CSV exports through two buttons on one admin page. The
 * customer import first collects the phone and cell numbers of existing customers. It then walks
 * the file after a marker row: each row whose first cell is a positive number starts a customer,
 * and the following rows complete it. A customer is saved when the next one starts or when the
 * file ends. The product import indexes existing products by code and hands each row after its
 * marker to ImportProduct. ImportProduct tracks the current supplier, creates new products and
 * gathers stock for known products into one inventory transaction, which the click handler saves
 * at the end.
 */
using Oblelor.Database;
using LumenWorks.Framework.IO.Csv;
using Pos.Shared;
using Pos.Shared.BusinessRule;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;

namespace WebSite.Admin.import
{
    public class ImportAvantage : AdminPage
    {
        /// <summary>
        /// Products created and rows matching an existing code; both start at zero for each page
        /// instance and feed the final message.
        /// </summary>
        int _iImported;
        int _iExisting;
        // on accumule les produits à stock non null ici, sauvegardé à la fin 
        private Transaction _importInventoryForExistingProduct;
        /// <summary>
        /// Category id from the last supplier row read; new products are linked to it, so a product
        /// listed before any supplier row gets 0.
        /// </summary>
        int _idSupplierCurrent;
        /// <summary>
        /// Existing products keyed by code, case-insensitively; rebuilt on each products click and
        /// only read by ImportProduct.
        /// </summary>
        private Dictionary<string, Product> _productsAlreadyImported;

        protected System.Web.UI.WebControls.FileUpload FileUploadCustomer;
        protected Button cmdImportCustomer;
        protected System.Web.UI.WebControls.FileUpload FileUploadProducts;
        protected Button cmdImportProducts;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.EnsurePermission(Permission.PRODUCT_EDIT | Permission.CUSTOMER_EDIT);
        }

        protected void cmdImportCustomer_Click(object sender, EventArgs e)
        {
            if (!this.FileUploadCustomer.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.ERROR, "Pas de fichier...");
                return;
            }
            int iLine = 0;
            int iDrawnIn = 0;
            int iNotUnique = 0;

            // A ten-digit number is also stored by its last seven digits, so a seven-digit number
            // in the file still matches; for example, 5145551234 also adds 5551234.
            HashSet<long> phones = new HashSet<long>(); //creation d'une liste temporaire des num
            foreach (var item in this.Db.Customers.Find())
            {
                // StrToInt64 gets 0 as its fallback, and a result of 0 is never added to the set.
                var phoneLong = Util.StrToInt64(Util.PhoneNormalized(item.Phone), 0);
                if (phoneLong != 0)
                {
                    phones.Add(phoneLong);
                    if (phoneLong.ToString().Length == 10)
                    {
                        phones.Add(phoneLong % 10000000);
                    }
                }
                phoneLong = Util.StrToInt64(Util.PhoneNormalized(item.Cell), 0);
                if (phoneLong != 0)
                {
                    phones.Add(phoneLong);
                    if (phoneLong.ToString().Length == 10)
                    {
                        phones.Add(phoneLong % 10000000);
                    }
                }
            }
            // Rows are ignored until the marker row "Liste générale des clients" sets this; the
            // marker row itself is not processed.
            bool start = false;
            using (StreamReader reader = new StreamReader(FileUploadCustomer.FileContent, Encoding.Default, true))   //creation d'un lecteur de fichiers .csv
            using (CsvReader csv = new CachedCsvReader(reader, false))
            {
                // The customer being built across rows. It stays null after a known or nameless
                // number, so that customer's continuation rows are dropped.
                Customer customer = null;
                while (csv.ReadNextRecord())
                {
                    iLine++;
                    var firstCell = csv[0];
                    if (!start)
                    {
                        if (firstCell == "Liste générale des clients")
                        {
                            start = true; //traitement des lignes pret
                        }
                    }
                    else
                    {
                        // A first cell that converts to a positive number starts a new customer;
                        // any other row is a continuation row for the current one.
                        var phone = (long)Util.StrToDecimal(firstCell, true); //recuperation num
                        if (phone > 0)
                        {
                            // Numbers below 2,000,000 are reported and skipped; for example,
                            // 1234567 is rejected. The continue leaves the current customer in
                            // place, so the following rows still apply to it.
                            if (phone < 2000000)
                            {
                                // on garde les numéros de téléphones cohérents uniquement
                                UserMessage.AddMessage(MsgCategory.ERROR, $"rejected: {phone}");
                                continue;
                            }
                            // A new customer row means the previous customer is complete, so it is
                            // saved before the variable is cleared.
                            if (customer != null)  //remplissage de la db avec le nom et le num
                            {
                                customer.Save();
                                iDrawnIn++;
                            }
                            customer = null;
                            // Numbers already known, including the last seven digits of existing
                            // ten-digit numbers, are counted as existing and not imported.
                            if (phones.Contains(phone))
                            {
                                iNotUnique++;
                                continue;   //numero deja existant dans notre liste
                            }
                            iLine = 0;
                            var name = Util.LowerCaseName(csv[1].Trim());
                            if (string.IsNullOrWhiteSpace(name)) //si nom nulle 
                                continue; //retour 
                            customer = new Customer();
                            customer.Name = name;
                            customer.Phone = Util.PhoneNumberFormatting(phone.ToString());
                            // Everything from the first '#' is dropped; for example, "abc #12"
                            // keeps "abc " with its trailing space.
                            int pos = name.IndexOf('#');
                            if (pos != -1)
                            {
                                customer.Name = name.Substring(0, pos);
                            }
                            // Column 2 of the customer row becomes Address1 and may be null; on
                            // continuation rows the same column becomes City instead.
                            customer.Address1 = this.GetAddressNoQcNoCanada(csv[2]);
                        }
                        else if (customer != null)
                        {
                            // on préfère la ligne suivante pour la ville (logique de quand le champ 'NumCompte' est vide)
                            string city = this.GetAddressNoQcNoCanada(csv[2]);
                            // Each continuation row with a usable value overwrites City, so the
                            // last one wins.
                            if (city != null)
                            {
                                customer.City = city;
                            }
                        }
                        // Runs for the customer row and for every continuation row, so any of them
                        // can contribute a number from column 3.
                        if (customer != null)
                        {
                            // split ligne pour inscrire cell ou phone
                            var extension = csv[3].Trim();
                            int extensionMinLength = 6;
                            // Column 3 needs at least 13 characters, and the number is taken from
                            // index 6 onwards.
                            if (extension.Length >= extensionMinLength + 7) // return => [code postal] [6 chars de start line = \r\n(999) ] [7 chars pour le numéro de téléphone]
                            {
                                var ext = Util.PhoneNumberFormatting(extension.Substring(extensionMinLength));
                                // A number equal to Phone is ignored; otherwise the branches below
                                // choose between replacing Phone, filling Cell and appending to
                                // Notes.
                                if (ext != customer.Phone)
                                {
                                    if (ext.EndsWith(customer.Phone))
                                    {
                                        // on préfère le numéro avec extension affiché
                                        customer.Phone = ext;
                                    }
                                    else if (customer.Cell == null)
                                    {
                                        customer.Cell = ext;
                                    }
                                    else if (ext != customer.Cell)
                                    {
                                        // With Notes empty, the result starts with the line break.
                                        customer.Notes = customer.Notes + Environment.NewLine + ext;
                                    }
                                }
                            }
                        }
                    }
                }
                // The last customer has no following customer row to trigger its save, so it is
                // saved here.
                if (customer != null)
                {
                    customer.Save();
                    iDrawnIn++;
                }
            }
            // Rejected numbers and nameless rows appear in neither count.
            UserMessage.AddMessage(MsgCategory.SUCCESS, $"Nouveau: {iDrawnIn}, existant: {iNotUnique}", "Importation complété");
        }

        /// <summary>
        /// Returns the trimmed text, or null for blank text or for the bare values "Qc" and
        /// "Canada" in any case. The City caller skips null, while Address1 receives it as is.
        /// </summary>
        private string GetAddressNoQcNoCanada(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }
            input = input.Trim();
            if (input.Equals("Qc", StringComparison.CurrentCultureIgnoreCase) ||
                input.Equals("Canada", StringComparison.CurrentCultureIgnoreCase))
            {
                return null;
            }
            return input;
        }

        protected void cmdImportProducts_Click(object sender, EventArgs e)
        {
            if (!this.FileUploadProducts.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.ERROR, "Pas de fichier...");
                return;
            }
            // Runs once per click before any row, because ImportProduct resolves supplier and
            // product categories through the same helper.
            ImportCategoryHelper.Reset(true);
            // When two products share a code, the first one returned by FindAll is kept.
            _productsAlreadyImported = new Dictionary<string, Product>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var product in Product.FindAll(false))
            {
                if (!string.IsNullOrWhiteSpace(product.Code))
                {
                    if (!this._productsAlreadyImported.ContainsKey(product.Code))
                    {
                        this._productsAlreadyImported.Add(product.Code, product);
                    }
                }
            }

            // Same marker scheme as the customer import, using "Analyse des stocks par
            // fournisseur".
            bool start = false;
            using (StreamReader reader = new StreamReader(FileUploadProducts.FileContent, Encoding.Default, true))   //creation d'un lecteur de fichiers .csv
            using (CsvReader csv = new CachedCsvReader(reader, false))
            {
                while (csv.ReadNextRecord())
                {
                    var firstCell = csv[0];
                    if (!start)
                    {
                        if (firstCell == "Analyse des stocks par fournisseur")
                        {
                            start = true; //traitement des lignes pret
                        }
                    }
                    else
                    {
                        // ImportProduct reads the stock row itself, so each product consumes two
                        // records and the loop resumes after them.
                        this.ImportProduct(csv);
                    }
                }
            }
            UserMessage.AddMessage(MsgCategory.SUCCESS, $"Nouveau produit: {_iImported}. Existant: {_iExisting}");
            // The transaction exists only if some existing product had a nonzero quantity; one
            // Save stores a line for each of them.
            if (_importInventoryForExistingProduct != null)
            {
                _importInventoryForExistingProduct.Save();
                UserMessage.AddMessage(MsgCategory.SUCCESS, $"Ajoute de l'inventaire pour {_importInventoryForExistingProduct.Lines.Count} produits");
            }
        }

        /// <summary>
        /// Matched case-sensitively against the untrimmed first cell.
        /// </summary>
        const string SupplierPrefix = "FOURNISSEUR:";

        /// <summary>
        /// A product spans two rows: the code row, with title, category, cost and price in columns
        /// 1 to 4, and the next row, whose column 1 holds the stock after a ':'. Supplier rows only
        /// update _idSupplierCurrent.
        /// </summary>
        private void ImportProduct(CsvReader reader)
        {
            var code = reader[0];
            if (string.IsNullOrWhiteSpace(code))
            {
                return;
            }
            if (code.StartsWith(SupplierPrefix))
            {
                // The first two space-separated words are dropped and the rest rejoined; for
                // example, "FOURNISSEUR: 12 Foo Bar" gives "Foo Bar".
                string supplierName = string.Join(" ", code.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Skip(2));
                _idSupplierCurrent = ImportCategoryHelper.GetCategory(supplierName, CategoryType.SUPPLIER);
            }
            else
            {
                // The prefix check used the raw cell; the code is trimmed here before the lookup
                // and before being stored.
                code = reader[0];
                if (!string.IsNullOrWhiteSpace(code))
                {
                    code = code.Trim();
                }
                if (_productsAlreadyImported.ContainsKey(code))
                {
                    _iExisting++;
                    // find the inventory
                    reader.ReadNextRecord();
                    var inventory = reader[1];
                    // FindNumberAfter gets 0 as its fallback, and a zero quantity adds no line.
                    decimal iqty = UtilWeb.FindNumberAfter(":", inventory, 0);
                    if (iqty != 0)
                    {
                        // Created on the first nonzero quantity, so a file with none saves no
                        // transaction.
                        if (_importInventoryForExistingProduct == null)
                        {
                            _importInventoryForExistingProduct = new Transaction();
                            _importInventoryForExistingProduct.Type = TransactionType.INVENTORY;
                            _importInventoryForExistingProduct.IdStore = Settings.IdStoreDefault;
                            _importInventoryForExistingProduct.Notes = "Importation Avantage";
                        }
                        // The quantity goes in with its sign reversed; for example, a stock of 5
                        // gives a line of -5.
                        _importInventoryForExistingProduct.AddLine(_productsAlreadyImported[code], -iqty);
                    }
                    return;
                }
                Product product = new Product();
                product.Code = code;
                product.TitleFr = Util.LowerCaseName(reader[1]);
                var categoryName = Util.LowerCaseName(reader[2]);
                product.IdCategoryDefault = ImportCategoryHelper.GetCategory(categoryName, CategoryType.PRODUCT);
                product.CostMaterial = Util.StrToDecimal(reader[3]);
                product.Price = Util.StrToDecimal(reader[4]);
                // Replaces any supplier set with just the current supplier.
                product.IdCategorySuppliers = new System.Collections.Generic.HashSet<int> { _idSupplierCurrent };
                // 'read barcode' puis 'Stock actuel' sur la meme ligne
                reader.ReadNextRecord();
                var inv = reader[1];
                var qty = UtilWeb.FindNumberAfter(":", inv, 0);
                if (qty != 0)
                {
                    // A nonzero stock is set on the default store's inventory before the single
                    // Save below.
                    product.GetInventoryForStore(Settings.IdStoreDefault).Qty = qty;
                }
                product.Save();
                _iImported++;
            }
        }
    }
}
