/*
 * Imports data from uploaded CSV exports into the store database: attribute value lists for the X,
 * Y and Z axes, products with their stock per store, customers, and gift cards and credit notes.
 * cmdGo_Click sets the order: the X, Y and Z line files are read first and fill _attributs,
 * _attributMapping and _attribToSave, and the changed attributes are saved. Only then does either
 * ImportInventoryOnly or ImportMatrixFromDB read the matrix file and resolve each row's attribute
 * values through GetAttributeName and GetAttributeValue. Customers and gift cards follow. A JSON
 * file of ProductRetail keys, loaded into missingProducts on every request, carries rows that
 * could not be matched from one run to the next; chkYOver1000Only restricts an import to just
 * those rows.
 */
using Oblelor;
using Oblelor.Database;
using LumenWorks.Framework.IO.Csv;
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;
using WebSite.Admin;

namespace WebSite.Admin.import
{
    public partial class ImportRetailPoint : AdminPage
    {
        /// <summary>
        /// The store list is filled only on the first request, so the chosen store survives the
        /// postback. The JSON key file, however, is read on every request, including the postback
        /// of an import.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                foreach (var store in Db.Stores.ActiveStores)
                {
                    lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
                }
            }

            // With no file present, missingProducts stays the empty set created by its field
            // initializer, which ImportInventoryOnly then adds to.
            if (File.Exists(FilenameMissingProducts))
            {
                missingProducts = new HashSet<string>(JsonConvert.DeserializeObject<string[]>(File.ReadAllText(FilenameMissingProducts)));
                UserMessage.AddMessage(MsgCategory.Warning, string.Format("Produits manquants: {0}", missingProducts.Count), "Fichier présent");
            }
        }

        /// <summary>
        /// Groups every product by its Code, because several products can share one code, one for
        /// each attribute combination. ImportInventoryOnly then narrows each list by attribute
        /// values. Products with a blank or whitespace code never enter the lookup.
        /// </summary>
        private Dictionary<string, List<Product>> GetProductLookupByCode()
        {
            Dictionary<string, List<Product>> productLookupByCode = new Dictionary<string, List<Product>>();
            foreach (Product p in Product.FindAll(false))  // possible out of memory if large number of products
            {
                string code = p.Code;
                if (!String.IsNullOrWhiteSpace(code))
                {
                    List<Product> products;
                    if (!productLookupByCode.TryGetValue(code, out products))
                    {
                        products = new List<Product>();
                        productLookupByCode[code] = products;
                    }
                    products.Add(p);
                }
            }
            return productLookupByCode;
        }

        /// <summary>
        /// Matches existing products only and never creates any. Each matrix row is looked up by
        /// code, filtered down by its X, Y and Z values, and when exactly one product remains, the
        /// stock difference goes into one InventoryCount transaction that is saved at the end.
        /// </summary>
        private void ImportInventoryOnly()
        {
            Transaction t = new Transaction();
            t.Type = TransactionType.InventoryCount;
            // StrToInt falls back to 0, so with no store selected the transaction is built for
            // store id 0.
            t.IdStore = Util.StrToInt(lstStore.SelectedValue, 0);
            t.Notes = "Importation initiale RetailPoint " + Db.Stores.GetStoreName(t.IdStore);
            if (chkYOver1000Only.Checked)
            {
                t.Notes += " partie 4";
            }

            // Writes the stored setting and the in-memory Settings.Current together, so the rest
            // of this request sees the same value that was persisted.
            if (Settings.Current.GroupBy != GroupProductBy.Name)
            {
                Settings.Current.Update("GroupBy", ((int)GroupProductBy.Name).ToString());
                Settings.Current.GroupBy = GroupProductBy.Name;
            }

            Dictionary<string, List<Product>> productCodeLookup = GetProductLookupByCode();
            int notFound = 0;
            bool updateNotFoundFile = false;

            // Null means every row is processed. With the checkbox set, only rows whose key
            // appears in the JSON file are processed, and if the file is missing the method stops
            // before reading the upload.
            HashSet<string> productToReimport = null;
            if (chkYOver1000Only.Checked)
            {
                if (File.Exists(FilenameMissingProducts))
                {
                    productToReimport = new HashSet<string>(JsonConvert.DeserializeObject<string[]>(File.ReadAllText(FilenameMissingProducts)));
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Manque le fichier " + FilenameMissingProducts);
                    return;
                }
            }

            // Keyed by attribute Name, so the X, Y and Z attributes saved by cmdGo_Click just
            // before this call are found here. ToDictionary throws if two attributes share a name.
            Dictionary<string, Attribut> attributLookup = _db.Attributs.Find().ToDictionary(a => a.Name, a => a);

            // The third argument lets a byte-order mark override Encoding.Default. CachedCsvReader
            // with true treats the first row as headers, which is why columns are read by name
            // below.
            using (StreamReader r = new StreamReader(uploadFileMatrix.FileContent, Encoding.Default, true))
            using (CsvReader reader = new CachedCsvReader(r, true))
            {
                while (reader.ReadNextRecord())
                {
                    // Rows with a blank code, or a code not in the lookup, are skipped silently
                    // and are not counted in notFound.
                    string code = reader["CDPRODUIT"].Trim();
                    List<Product> products;

                    if (!String.IsNullOrWhiteSpace(code) &&
                        productCodeLookup.TryGetValue(code, out products))
                    {
                        string xyz = reader["cdscale"];
                        // Rows without a cdscale value carry no matrix position and are skipped
                        // entirely.
                        if (!String.IsNullOrWhiteSpace(xyz))
                        {
                            ushort matrixX;
                            ushort matrixY;
                            ushort matrixZ;
                            Attribut attributX;
                            Attribut attributY;
                            Attribut attributZ;

                            // GetAttributeValue passes the raw sequence number through, or in
                            // combined mode maps it to the merged value id. An unmapped position
                            // comes back as 0.
                            matrixX = (ushort)Util.StrToDecimal(reader["NumSeqX"], true);
                            ushort valueX = GetAttributeValue("X", xyz, matrixX);

                            matrixY = (ushort)Util.StrToDecimal(reader["NumSeqY"], true);
                            ushort valueY = GetAttributeValue("Y", xyz, matrixY);

                            matrixZ = (ushort)Util.StrToDecimal(reader["NumSeqZ"], true);
                            ushort valueZ = GetAttributeValue("Z", xyz, matrixZ);

                            // The key is built from the raw sequence numbers, not the mapped
                            // values, which matches how cmdFindMissingProducts writes the keys.
                            if (productToReimport != null)
                            {
                                string productKey = new ProductRetail(code, matrixX, matrixY, matrixZ).ToString();
                                if (!productToReimport.Contains(productKey))
                                {
                                    continue;
                                }
                            }

                            // Because of short-circuit evaluation, a valueX of 0 leaves attributX
                            // null. Such a row is then reported as an error below and gets no
                            // inventory line.
                            attributX = null;
                            if (valueX != 0 &&  
                                attributLookup.TryGetValue(GetAttributeName("X", xyz), out attributX))     // X can be null
                            {
                                // Where plus ToList builds a new list, so the list stored in
                                // productCodeLookup is never changed by the filtering. ToList also
                                // runs the lambda at once, while the captured attributX still
                                // holds this row's attribute.
                                products = products.Where(p => p.IsAttributSet(attributX.Id, valueX)).ToList();
                            }

                            if (attributX == null)
                            {
                                UserMessage.AddMessage(MsgCategory.Error, "attribut X" + xyz + " non trouvé");
                            }
                            else
                            {
                                attributY = null;
                                // The Y and Z filters are optional: a zero value or an unknown
                                // attribute name leaves the candidate list as it was.
                                if (!String.IsNullOrWhiteSpace(xyz) &&
                                    valueY != 0 &&
                                    attributLookup.TryGetValue(GetAttributeName("Y", xyz), out attributY))
                                {
                                    products = products.Where(p => p.IsAttributSet(attributY.Id, valueY)).ToList();
                                }

                                attributZ = null;
                                if (!String.IsNullOrWhiteSpace(xyz) &&
                                     valueZ != 0 &&
                                     attributLookup.TryGetValue(GetAttributeName("Z", xyz), out attributZ))
                                {
                                    products = products.Where(p => p.IsAttributSet(attributZ.Id, valueZ)).ToList();
                                }

                                // For example, code ABC has three products and the X and Y filters
                                // leave one. If its stock is 5 and QteEnMain is 3, AddLine
                                // receives 5 - 3 = 2. Equal stock adds no line.
                                if (products.Count == 1)
                                {
                                    Product p = products[0];
                                    decimal newStock = Util.StrToDecimal(reader["QteEnMain"], true);
                                    decimal oldStock = p.GetInventoryForStore(t.IdStore).InStock;
                                    if (oldStock != newStock)
                                    {
                                        t.AddLine(p, oldStock - newStock);
                                    }
                                }
                                else if (products.Count > 1)
                                {
                                    // More than one match adds no inventory and only reports the
                                    // row's key.
                                    UserMessage.AddMessage(MsgCategory.Info, new ProductRetail(code, matrixX, matrixY, matrixZ).ToString(), "Duplicat");
                                }
                                else
                                {
                                    // With no match, the key is added once to missingProducts, and
                                    // the file is flagged for rewriting only when the key is new.
                                    // notFound counts every such row, repeats included.
                                    string key = new ProductRetail(code, matrixX, matrixY, matrixZ).ToString();
                                    if (!missingProducts.Contains(key))
                                    {
                                        missingProducts.Add(key);
                                        updateNotFoundFile = true;
                                    }

                                    notFound++;
                                }
                            }
                        }
                    }
                }
            }

            // The transaction is saved only when at least one line differs, so an upload with no
            // stock changes writes nothing.
            if (t.Lines.Count > 0)
            {
                t.Save();
                UserMessage.AddMessage(MsgCategory.Info, String.Format("Ajoute d'inventaire pour {0} produits", t.Lines.Count));
            }

            // The key file is rewritten only when the set holds more than one key and this run
            // added at least one new key.
            if (missingProducts.Count > 1)
            {
                if (updateNotFoundFile)
                {
                    File.WriteAllText(FilenameMissingProducts, JsonConvert.SerializeObject(missingProducts));
                }

                UserMessage.AddMessage(MsgCategory.Warning, String.Format("Produits à importé: {0}", missingProducts.Count));
            }

            if (notFound > 0)
            {
                UserMessage.AddMessage(MsgCategory.Warning, String.Format("Produit manquant dans ce fichier: {0}", notFound));
            }
        }
        /// <summary>
        /// Reads the matrix file keyed by barcode. An unknown barcode creates a full product with
        /// its brand, category, season and X/Y/Z attributes. A known barcode only gets its Y
        /// attribute filled in when it is missing. Every row that is kept then feeds the same
        /// stock-difference transaction that ImportInventoryOnly uses.
        /// </summary>
        private void ImportMatrixFromDB()
        {
            if (!uploadFileMatrix.HasFile)
            {
                return;
            }

            // In combined mode, sequence numbers can be translated only through _attributMapping.
            // That mapping is filled by ImportLineFile during this same click, so the line files
            // must be uploaded together with the matrix file.
            if (chkCombineXYZ.Checked && _attributMapping.Count == 0)
            {
                UserMessage.AddMessage(MsgCategory.Error, "Vous devrez fournir les fichiers X, y et Z");
                return;
            }

            // When two products share a barcode, the one enumerated last wins. Products created
            // further down are not added to this lookup.
            foreach (Product p in Product.FindAll(false))
            {
                if (!string.IsNullOrWhiteSpace(p.BarCode))
                {
                    _productLookupByBarCode[p.BarCode] = p;
                }
            }
            // Reports how many barcodes were known before any row was read.
            UserMessage.AddMessage(MsgCategory.Warning, string.Format("Avant import: {0} produits avec code à barres", _productLookupByBarCode.Count));
            
            Transaction t = new Transaction();
            t.Type = TransactionType.InventoryCount;
            t.IdStore = Util.StrToInt(lstStore.SelectedValue, 0);
            t.Notes = "Importation initiale RetailPoint " + Db.Stores.GetStoreName(t.IdStore);

            Dictionary<string, Attribut> attributLookup = _db.Attributs.Find().ToDictionary(a => a.Name, a => a);

            int newProduct = 0, newAttributs = 0, upToDateCount = 0;

            // Same reimport filter as in ImportInventoryOnly. A missing key file ends the method
            // before any product is created.
            HashSet<string> productToReimport = null;
            if (chkYOver1000Only.Checked)
            {
                if (File.Exists(FilenameMissingProducts))
                {
                    productToReimport = new HashSet<string>(JsonConvert.DeserializeObject<string[]>(File.ReadAllText(FilenameMissingProducts)));
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Manque le fichier " + FilenameMissingProducts);
                    return;
                }
            }

            int noBarCodeCount = 0;
            using (StreamReader r = new StreamReader(uploadFileMatrix.FileContent, Encoding.Default, true))
            using (CsvReader reader = new CachedCsvReader(r, true))
            {
                while (reader.ReadNextRecord())
                {
                    // Find the product
                    long barCode = (long)Util.StrToDecimal(reader["rp_barcode"], false);
                    // The barcode goes through a numeric conversion, so the lookup key is the
                    // number's plain text. A row whose barcode converts to 0 is counted and
                    // skipped, with no product and no stock line.
                    if (barCode == 0)
                    {
                        noBarCodeCount++;
                        continue;
                    }
                    string strBarCode = barCode.ToString();
                    
                    // product stays null for an unknown barcode, and that selects the creation
                    // branch below.
                    _productLookupByBarCode.TryGetValue(strBarCode, out Product product);

                    // Read before the branch because both paths use the sequence numbers, and the
                    // creation path also uses them for the reimport key.
                    ushort matrixX = (ushort)Util.StrToDecimal(reader["NumSeqX"], true);
                    ushort matrixY = (ushort)Util.StrToDecimal(reader["NumSeqY"], true);
                    ushort matrixZ = (ushort)Util.StrToDecimal(reader["NumSeqZ"], true);
                    string xyz = reader["cdscale"];

                    if (product == null)
                    {
                        product = new Product(true, null);
                        product.Barcodes = strBarCode;
                        product.Code = reader["CdProduit"];
                        product.CodeSupplier = reader["numprodfou"];
                        product.TitleFr = Util.LowerCaseName(reader["DESCRIPTL1"], false);
                        // A row with no title is skipped before saving, so it also gets no
                        // inventory line.
                        if (String.IsNullOrWhiteSpace(product.TitleFr))
                        {
                            continue;
                        }

                        product.CostMaterial = Util.StrToDecimal(reader["COUTRFOU"], true);
                        product.Price = Util.StrToDecimal(reader["PRIX1"], true);

                        string strFabricant = Util.LowerCaseName(reader["CDFOURN"], false);
                        Category fabricant = ImportProductHelper.GetBrand(strFabricant);
                        if (fabricant != null)
                        {
                            product.IdCategoryBrand = fabricant.Id;
                        }

                        // The result of TryParseExact is ignored. On failure the out value is
                        // DateTime.MinValue, and that is stored as the creation date.
                        DateTime.TryParseExact(reader["datecreati"], DateFormat, Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime dateCreated); product.DateCreated = dateCreated;
                        // ImportProductHelper finds or creates the category from the department
                        // and subdepartment pair. Its cache is reset at the start of cmdGo_Click.
                        product.IdCategoryDefault = ImportProductHelper.GetCategoryOrCreated(Util.LowerCaseName(reader["DEPARTMENT"], false), Util.LowerCaseName(reader["SUBDEPARTM"], false)).Id;

                        ImportProductHelper.AddAttrib(product, "Saison", reader["SEASON"], false);
                        product.DescriptionFr = reader["specificat"];

                        // Attributes are set only when the row has a cdscale value. Without one,
                        // the product is saved with no matrix attributes.
                        if (!String.IsNullOrWhiteSpace(xyz))
                        {
                            ushort valueX = GetAttributeValue("X", xyz, matrixX);

                            // The reimport filter is applied only to rows that would create a
                            // product. Rows for known barcodes still update attributes and stock.
                            if (chkYOver1000Only.Checked && productToReimport != null)
                            {

                                string productKey = new ProductRetail(product.Code, matrixX, matrixY, matrixZ).ToString();
                                if (!productToReimport.Contains(productKey))
                                {
                                    continue;
                                }
                            }

                            ushort valueY = GetAttributeValue("Y", xyz, matrixY);
                            ushort valueZ = GetAttributeValue("Z", xyz, matrixZ);

                            // Each axis is set only when its value is nonzero and an attribute
                            // with the computed name exists in attributLookup.
                            if (valueX != 0 && attributLookup.TryGetValue(GetAttributeName("X", xyz), out Attribut attributX))
                            {
                                product.AttributSet(attributX.Id, valueX);
                            }
                            if (valueY != 0 && attributLookup.TryGetValue(GetAttributeName("Y", xyz), out Attribut attributY))
                            {
                                product.AttributSet(attributY.Id, valueY);
                            }
                            if (valueZ != 0 && attributLookup.TryGetValue(GetAttributeName("Z", xyz), out Attribut attributZ))
                            {
                                product.AttributSet(attributZ.Id, valueZ);
                            }
                        }

                        product.Save((SqlConnection)null, (SqlTransaction)null);
                        newProduct++;
                    }
                    else
                    {
                        // Add missing line
                        ushort valueY = GetAttributeValue("Y", xyz, matrixY);
                        // For a known product only the Y axis is checked. It is written when the
                        // attribute is unset or its stored value text is blank.
                        if (valueY != 0 && attributLookup.TryGetValue(GetAttributeName("Y", xyz), out Attribut attributY))
                        {
                            if (!product.IsAttributSet(attributY) || String.IsNullOrWhiteSpace(product.GetAttributValuesStr(attributY.Id)))
                            {
                                // Removing first clears any blank entry before the real value is
                                // set. The product is then saved for each row that changes it.
                                product.AttributRemove(attributY.Id); // remove any blank line
                                product.AttributSet(attributY.Id, valueY);
                                product.Save((SqlConnection)null, (SqlTransaction)null);
                                newAttributs++;
                            }
                        }
                    }

                    // Update inventory
                    decimal newStock = Util.StrToDecimal(reader["QteEnMain"], true);
                    // Runs for both new and existing products. For example, stock 0 and QteEnMain
                    // 4 give an AddLine amount of 0 - 4 = -4. Equal stock only increases
                    // upToDateCount.
                    decimal oldStock = product.GetInventoryForStore(t.IdStore).InStock;
                    if (oldStock != newStock)
                    {
                        t.AddLine(product, oldStock - newStock);
                    }
                    else
                    {
                        upToDateCount++;
                    }
                }
            }

            // As in ImportInventoryOnly, the transaction is saved only when it has at least one
            // line.
            if (t.Lines.Count > 0)
            {
                t.Save();
                UserMessage.AddMessage(MsgCategory.Info, String.Format("Ajoute d'inventaire pour {0} produits", t.Lines.Count));
            }

            if (newProduct > 0)
            {
                UserMessage.AddMessage(MsgCategory.Info, String.Format("Création de {0} nouveaux produits", newProduct));
            }
            else
            {
                UserMessage.AddMessage(MsgCategory.Warning, "Pas de nouveau produit créé");
            }
            if (newAttributs > 0)
            {
                UserMessage.AddMessage(MsgCategory.Info, String.Format("Mise à jour de {0} produits", newAttributs));
            }

            if (noBarCodeCount > 0)
            {
                UserMessage.AddMessage(MsgCategory.Warning, String.Format("Produits sans code à barre (ignoré): {0}", noBarCodeCount));
            }
            if (upToDateCount > 0)
            {
                UserMessage.AddMessage(MsgCategory.Warning, String.Format("Produits sans changement de quantité en inventaire: {0}", upToDateCount));
            }
        }
        /// <summary>
        /// The order matters. Attributes from the line files are saved before the product import,
        /// because that import reloads attributes from the database by name and would not find new
        /// ones otherwise. Customers are imported before gift cards, so customers created in this
        /// run are in the gift card lookup.
        /// </summary>
        protected void cmdGo_Click(object sender, EventArgs e)
        {
            // Clears the brand and category cache of ImportProductHelper so this run starts from
            // the current database.
            ImportProductHelper.ResetCache();
            // Fresh per click. ImportAttrib adds newly created attributes to it, so later rows and
            // later prefixes reuse them instead of creating duplicates.
            _attributs = _db.Attributs.Find().ToDictionary(a => a.Name, a => a);
            _attribToSave = new HashSet<Attribut>();

            ImportLineFile(uploadFileLineX, XPrefix);
            ImportLineFile(uploadFileLineY, YPrefix);
            ImportLineFile(uploadFileLineZ, ZPrefix);
            // _attribToSave is a set, so each attribute that gained values is saved once, even if
            // many rows touched it.
            foreach (var attrib in _attribToSave)
            {
                attrib.Save();
            }

            // chkOnlyInventory chooses between adjusting stock for existing products and creating
            // products from the matrix file.
            if (chkOnlyInventory.Checked)
            {
                ImportInventoryOnly();
            }
            else
            {
                ImportMatrixFromDB();

                if (chkRemoveAttribUnused.Checked)
                {
                    AdminGeneral.AttributRemoveUsued();
                }
            }

            ImportCustomer();
            ImportGiftCardAndCreditNote();
        }

        /// <summary>
        /// Each row goes to ImportAttrib. Only rows it accepts are counted, and a missing upload
        /// does nothing.
        /// </summary>
        private void ImportLineFile(System.Web.UI.WebControls.FileUpload file, string prefix)
        {
            if (file.HasFile)
            {
                int imported = 0;

                using (StreamReader r = new StreamReader(file.FileContent, Encoding.Default, true))
                using (CsvReader reader = new CachedCsvReader(r, true))
                {
                    while (reader.ReadNextRecord())
                    {
                        if (ImportAttrib(prefix, reader))
                        {
                            imported++;
                        }
                    }
                }

                if (imported > 0)
                {
                    UserMessage.AddMessage(MsgCategory.Info, String.Format("Importation de {0} {1}", imported, prefix));
                }
            }
        }
        /// <summary>
        /// Matches customers by email first, then by IdReferrer holding the external id from column
        /// 0, and creates a customer when neither matches. Each matched or new customer is
        /// overwritten with the file's name, address, contact details and points, and may get a
        /// credit to reach the file's balance.
        /// </summary>
        private void ImportCustomer()
        {
            if (uploadFileCustomer.HasFile)
            {
                Dictionary<int, Customer> lookup = new Dictionary<int, Customer>();
                // Email matching ignores case under the current culture. When several customers
                // share an email, the last one enumerated wins.
                Dictionary<string, Customer> emailLookup = new Dictionary<string, Customer>(StringComparer.CurrentCultureIgnoreCase);

                foreach (var cust in Db.Customers.Find())
                {
                    if (cust.IdReferrer != 0)
                    {
                        lookup[cust.IdReferrer] = cust;
                    }
                    if (!String.IsNullOrWhiteSpace(cust.Email))
                    {
                        emailLookup[cust.Email] = cust;
                    }
                }

                int imported = 0, updated = 0, creditNoteCreated = 0;
                using (StreamReader r = new StreamReader(uploadFileCustomer.FileContent, Encoding.Default, true))
                using (CsvReader reader = new CachedCsvReader(r, true))
                {
                    while (reader.ReadNextRecord())
                    {
                        // Rows whose first column is blank or converts to 0 are skipped.
                        string strExternalId = reader[0];
                        if (!String.IsNullOrWhiteSpace(strExternalId))
                        {
                            int externalId = Util.StrToInt(strExternalId, 0);
                            if (externalId != 0)
                            {
                                Customer cust;
                                string email = reader["email"];
                                // A customer matched by email keeps its existing IdReferrer. Only
                                // a newly created customer receives the file's external id.
                                if (!emailLookup.TryGetValue(email, out cust) && !lookup.TryGetValue(externalId, out cust))
                                {
                                    cust = new Customer();
                                    cust.IdReferrer = externalId;
                                }
                                cust.FirstName = Util.LowerCaseName(reader["prenom"], false);
                                cust.LastName = Util.LowerCaseName(reader["nomfamille"], false);

                                Address a = new Address();
                                // The two address lines are joined and trimmed, and the apartment
                                // is appended after " #". The street line is always rebuilt, so
                                // Street2 is cleared.
                                a.Street1 = Util.LowerCaseName((reader["lignedadd1"] + " " + reader["lignedadd2"]).Trim(), false);
                                string apartment = reader["appartemen"];
                                if (!String.IsNullOrWhiteSpace(apartment))
                                    a.Street1 += " #" + apartment;
                                a.Street2 = null;
                                a.Locality = Util.LowerCaseName(reader["cdville"], false);

                                a.RegionCode = reader["cdprovet"];
                                // A region longer than two characters is treated as a name rather
                                // than a code. For example, QC stays in RegionCode, while Ontario
                                // moves to Region and RegionCode becomes null.
                                if (a.RegionCode != null && a.RegionCode.Length > 2)
                                {
                                    a.Region = a.RegionCode;
                                    a.RegionCode = null;
                                }
                                a.Country = reader["cdpays"];
                                a.PostalCode = reader["codepostal"];
                                cust.SetBillingAddress(a);

                                cust.Phone = reader["tel"];
                                cust.Cell = reader["telautre"];
                                cust.Email = email;
                                cust.Notes = reader["memo"];

                                DateTime dateCreated;
                                // Unlike product creation, the date is assigned only when parsing
                                // succeeds, so a bad date keeps the existing value.
                                if (DateTime.TryParseExact(reader["datecreati"], DateFormat, Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.None, out dateCreated))
                                {
                                    cust.DateCreated = dateCreated;
                                }
                                cust.Points = (int)Util.StrToDecimal(reader["fidelpoints"], true);
                                cust.Newsletter = Util.StrToBool(reader["consent_pub"], false);
                                // Counted before Save, while an Id of 0 still tells a new customer
                                // from an existing one.
                                if (cust.Id == 0)
                                {
                                    imported++;
                                }
                                else
                                {
                                    updated++;
                                }
                                cust.Save();

                                // The target credit is creditf minus accountbal. For example, 50 -
                                // 20 = 30. With a current Credit of 10, a Credit of 20 is saved to
                                // bring the total to 30. A target of zero or less creates nothing.
                                decimal creditFidel = Util.StrToDecimal(reader["creditf"], true) - Util.StrToDecimal(reader["accountbal"], true);
                                if (creditFidel > 0 && cust.Credit != creditFidel)
                                {
                                    Credit cred = new Credit();
                                    cred.Amount = creditFidel - cust.Credit;
                                    cred.IdCustomer = cust.Id;
                                    cred.Save();
                                    creditNoteCreated++;
                                }

                                if (!String.IsNullOrWhiteSpace(cust.Email))
                                {
                                    // Adding the saved customer lets a later row with the same
                                    // email update this record instead of creating another.
                                    emailLookup[cust.Email] = cust;
                                }
                            }
                        }
                    }

                    if (imported > 0)
                    {
                        UserMessage.AddMessage(MsgCategory.Info, String.Format("Nouveaux clients: {0}", imported));
                    }
                    if (updated > 0)
                    {
                        UserMessage.AddMessage(MsgCategory.Info, String.Format("Clients mis à jour: {0}", updated));
                    }
                    if (creditNoteCreated > 0)
                    {
                        UserMessage.AddMessage(MsgCategory.Info, String.Format("Note de crédit: {0}", creditNoteCreated));
                    }
                }
            }
        }
        /// <summary>
        /// Imports each row of the gift card file as either a gift transaction or a negative Credit
        /// for the matching customer. Rows marked USED and rows with no amount are skipped and
        /// counted as ignored.
        /// </summary>
        private void ImportGiftCardAndCreditNote()
        {
            if (uploadFileGiftCardAndCreditNote.HasFile)
            {
                Dictionary<int, Customer> lookup = new Dictionary<int, Customer>();
                foreach (var cust in Db.Customers.Find())
                {
                    if (cust.IdReferrer != 0)
                    {
                        lookup[cust.IdReferrer] = cust;
                    }
                }

                int countGiftCardImported = 0, countCreditNoteImported = 0, ignored = 0;
                using (StreamReader r = new StreamReader(uploadFileGiftCardAndCreditNote.FileContent, Encoding.Default, true))
                using (CsvReader reader = new CachedCsvReader(r, true))
                {
                    while (reader.ReadNextRecord())
                    {
                        if (reader["GIFTSTAT"] == "USED")
                        {
                            ignored++;
                            continue;
                        }

                        // An unknown or zero CDCLIENT yields a new, unsaved Customer whose Id is
                        // 0. That customer is never saved here.
                        int externalId = Util.StrToInt(reader["CDCLIENT"], 0);

                        Customer cust;
                        if (!lookup.TryGetValue(externalId, out cust))
                        {
                            cust = new Customer();
                            cust.IdReferrer = externalId;
                        }

                        // CURRENTVAL is preferred, with STARTVALUE as the fallback. A row where
                        // both are 0 is ignored.
                        decimal amount = Util.StrToDecimal(reader["CURRENTVAL"], true);
                        if (amount == 0)
                        {
                            amount = Util.StrToDecimal(reader["STARTVALUE"], true);
                        }
                        if (amount == 0)
                        {
                            ignored++;
                            continue;
                        }

                        // A DateTime.MinValue result is treated as "no date", and the record keeps
                        // the date given when it was saved.
                        DateTime dateCreation = Util.StrToDate(reader["DSOLD"]);

                        // NOTEORCERT equal to 1 marks a gift card. Any other value, blank
                        // included, is handled as a credit note.
                        bool giftCard = Util.StrToInt(reader["NOTEORCERT"], 0) == 1;

                        if (giftCard)
                        {
                            GiftTransaction giftTransaction = new GiftTransaction();
                            giftTransaction.Number = reader["NUMBER"];
                            giftTransaction.Amount = amount;
                            // cust is never null at this point, so an unmatched customer gives an
                            // IdCustomer of 0 and the card is still saved.
                            giftTransaction.IdCustomer = cust?.Id ?? 0;
                            giftTransaction.Save();
                            if (dateCreation != DateTime.MinValue)
                            {
                                // The date can only be set after Save, once the transaction
                                // exists.
                                giftTransaction.SetDate(dateCreation);
                            }
                            countGiftCardImported++;
                        }
                        else
                        {
                            Credit credit = new Credit();
                            // Stored negative, so an amount of 25 becomes -25. When the customer
                            // is unmatched, the note is reported as an error and is not saved or
                            // counted.
                            credit.Amount = -amount;
                            if (cust.Id == 0)
                            {
                                UserMessage.AddMessage(MsgCategory.Error, string.Format("Note de crédit {0:c} ne trouve pas le client", credit.Amount));
                            }
                            else
                            {
                                credit.IdCustomer = cust.Id;
                                credit.Save();
                                if (dateCreation != DateTime.MinValue)
                                {
                                    credit.SaveDate(dateCreation);
                                }
                                countCreditNoteImported++;
                            }
                        }
                    }

                    if (countGiftCardImported > 0)
                    {
                        UserMessage.AddMessage(MsgCategory.Info, String.Format("Cartes cadeaux importés: {0}", countGiftCardImported));
                    }
                    if (countCreditNoteImported > 0)
                    {
                        UserMessage.AddMessage(MsgCategory.Info, String.Format("Notes de crédit importés: {0}", countCreditNoteImported));
                    }
                    if (ignored > 0)
                    {
                        UserMessage.AddMessage(MsgCategory.Warning, String.Format("Ignoré: {0}", ignored));
                    }
                }
            }
        }

        /// <summary>
        /// Handles one row of an X, Y or Z line file. Column 0 is the matrix id, column 1 the value
        /// id, column 2 the value name and column 3 a fallback description. The row becomes a value
        /// of the attribute named by GetAttributeName, and the method returns true only when the
        /// row was taken.
        /// </summary>
        private bool ImportAttrib(string prefix, CsvReader reader)
        {
            // Rows flagged DELETED = 1 add nothing and are not counted.
            if (reader["DELETED"] == "1")
            {
                return false;
            }

            string idMatrix = reader[0];
            string matrixName = GetAttributeName(prefix, idMatrix);
            Attribut attrib;
            // A new attribute exists only in memory and in _attributs until cmdGo_Click saves the
            // ones listed in _attribToSave.
            if (!_attributs.TryGetValue(matrixName, out attrib))
            {
                attrib = new Attribut(_db);
                attrib.NameFr = matrixName;
                attrib.AddToDescription = true;
                attrib.IsMatrix = true;
                _attributs[attrib.NameFr] = attrib;
            }
            if (attrib.Values == null)  // some attributs might be missing values
            {
                attrib.Values = new List<AttributValue>();
            }

            // In combined mode, the value id from the file is used only as part of the mapping
            // key. Otherwise it becomes the stored value id.
            ushort idValue = (ushort)Util.StrToDecimal(reader[1], true);
            string value = reader[2];
            if (String.IsNullOrWhiteSpace(value))
            {
                value = reader[3]; // scale description (lower priority)
            }
                    
            // A row with neither a name nor a description is rejected and not counted.
            if (String.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            string nameLowCase = Util.LowerCaseName(value, false);
            
            // Combined mode merges values of every matrix on one axis by lowercase title. For
            // example, X attribute ids 1 and 2 exist, and matrix 10 value 3 "Rouge" and matrix 12
            // value 7 "rouge" both arrive. A value with id 3 is created once, and "X-10-3" and
            // "X-12-7" both map to 3.
            if (chkCombineXYZ.Checked)
            {
                var attribValue = attrib.Values.FirstOrDefault(v => v.TitleFr == nameLowCase);
                if (attribValue == null)
                {
                    attribValue = new AttributValue();
                    attribValue.TitleFr = nameLowCase;
                    attribValue.Id = (ushort)(1 + (attrib.Values.Count == 0 ? 0 : attrib.Values.Max(a => a.Id)));
                    attrib.Values.Add(attribValue);
                    _attribToSave.Add(attrib);
                }

                _attributMapping[AttributeValueLookup(prefix, idMatrix, idValue)] = attribValue.Id;
            }
            else
            {
                // Separate mode keeps the file's value id. When an id already exists, the first
                // title stays and the row still returns true.
                if (attrib.Values.All(av => av.Id != idValue))
                {
                    attrib.Values.Add(new AttributValue() { Id = idValue, TitleFr = nameLowCase });
                    _attribToSave.Add(attrib);
                }
            }

            return true;
        }
        /// <summary>
        /// Combined mode uses one attribute per axis, named just X, Y or Z. Otherwise the matrix id
        /// is appended, as in X12. Product import passes cdscale here, so it must equal column 0 of
        /// the line files.
        /// </summary>
        public string GetAttributeName(string prefix, string idMatrix)
        {
            if (chkCombineXYZ.Checked)
            {
                return prefix;
            }
            else
            {
                return prefix + idMatrix;
            }
        }
        /// <summary>
        /// For example, prefix Y, matrix 12 and value 4 give "Y-12-4". The same key is written by
        /// ImportAttrib and read by GetAttributeValue.
        /// </summary>
        private string AttributeValueLookup(string prefix, string idMatrix, ushort value)
        {
            return String.Format("{0}-{1}-{2}", prefix, idMatrix, value);
        }
        /// <summary>
        /// In combined mode, GetValueOrDefault returns 0 for an unmapped position, and every caller
        /// treats 0 as "no value for this axis".
        /// </summary>
        private ushort GetAttributeValue(string prefix, string idMatrix, ushort value)
        {
            if (chkCombineXYZ.Checked)
            {
                return _attributMapping.GetValueOrDefault(AttributeValueLookup(prefix, idMatrix, value));
            }
            else
            {
                // X YZ as independant
                return value;
            }
        }

        private readonly IDatabase _db = GlobalDb.DefaultNotNull;

        private const string XPrefix = "X";
        private const string YPrefix = "Y";
        private const string ZPrefix = "Z";
        /// <summary>
        /// Null until cmdGo_Click loads it. Every ImportAttrib call depends on that load having
        /// happened.
        /// </summary>
        private Dictionary<string, Attribut> _attributs;
        private HashSet<Attribut> _attribToSave;
        /// <summary>
        /// Day/month/year without leading zeros, parsed with the current thread culture, for both
        /// products and customers.
        /// </summary>
        private const string DateFormat = "d/M/yyyy";

        /// <summary>
        /// A single file beside the page, shared by every user and request, that holds the set of
        /// ProductRetail keys as a JSON array.
        /// </summary>
        private string FilenameMissingProducts
        {
            get
            {
                return Server.MapPath("products-to-reimport.txt");
            }
        }

        /// <summary>
        /// Builds the reimport key list from the matrix file. Rows with zero or negative quantity,
        /// blank cdscale, or a cdscale that parses to a nonzero integer are skipped. The keys are
        /// added to missingProducts, which already holds the file contents from Page_Load, so the
        /// whole union is written back.
        /// </summary>
        protected void cmdFindMissingProducts(object sender, EventArgs e)
        {
            using (StreamReader r = new StreamReader(uploadFileMatrix.FileContent, Encoding.Default, true))
            using (CsvReader reader = new CachedCsvReader(r, true))
            {
                while (reader.ReadNextRecord())
                {
                    ProductRetail product = new ProductRetail();

                    product.Code = reader["CdProduit"];
                    decimal qty = Util.StrToDecimal(reader["QteEnMain"], false);
                    if (qty <= 0)  // Ignore zero and negative values
                    {
                        continue;
                    }

                    string xyz = reader["cdscale"];
                    if (Util.StrToInt(xyz, 0) != 0)
                    {
                        continue;
                    }

                    if (!string.IsNullOrWhiteSpace(xyz))
                    {
                        product.X = (ushort)Util.StrToDecimal(reader["NumSeqX"], true);
                        product.Y = (ushort)Util.StrToDecimal(reader["NumSeqY"], true);
                        product.Z = (ushort)Util.StrToDecimal(reader["NumSeqZ"], true);
                        // The key comes from the code plus the three raw sequence numbers, the
                        // same form used by the reimport filters.
                        missingProducts.Add(product.ToString());
                    }
                }
            }

            UserMessage.AddMessage(MsgCategory.Info, String.Format("{0} produits", missingProducts.Count));
            File.WriteAllText(FilenameMissingProducts, JsonConvert.SerializeObject(missingProducts));
        }

        /// <summary>
        /// Loaded from the key file in Page_Load, extended by ImportInventoryOnly and
        /// cmdFindMissingProducts, and written back by both.
        /// </summary>
        private HashSet<string> missingProducts = new HashSet<string>();
        /// <summary>
        /// Filled by ImportAttrib only in combined mode, and empty on every new request, so it
        /// exists only during one cmdGo_Click.
        /// </summary>
        private Dictionary<string, ushort> _attributMapping = new Dictionary<string, ushort>();
        /// <summary>
        /// Filled by ImportMatrixFromDB, keyed by the product's BarCode text.
        /// </summary>
        private Dictionary<string, Product> _productLookupByBarCode = new Dictionary<string, Product>();
    }
}
