/*
 * Reimports a catalogue and stock from three uploaded exports. The tab-separated database script
 * creates products whose trimmed barcode is unknown, and only updates the tax code of known ones.
 * A fixed-width parent-child report then links case products to their unit products, and a
 * fixed-width stock report becomes one inventory transaction. All three passes share
 * productByBarCode, so products created in the first pass are found by the later ones. Barcodes
 * are normalised through TrimBarcode before each lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Pos.Shared;

namespace WebSite.Admin.import
{
    /// <summary>
    /// Reimportation de données de LPos.
    /// </summary>
    public partial class ImportLPos : System.Web.UI.Page
    {
        /// <summary>
        /// Products keyed by IdReference. GetConsigneId also adds the deposit products it creates,
        /// so each deposit id is created at most once per import.
        /// </summary>
        private Dictionary<int, Pos.Shared.Product> productLookupByRefId = new Dictionary<int, Pos.Shared.Product>();

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Normalises leading zeros. "0012345" has '2' at index 3, so only the first two zeros go,
        /// giving "12345". "0000123" gives "00123" because index 4 is '1'. "0000012" has zeros at
        /// indexes 3 and 4, so all leading zeros are trimmed, giving "12". Barcodes not starting
        /// with "00" are only trimmed of spaces.
        /// </summary>
        private string TrimBarcode(string barcode)
        {
            // Certain code barre commencent par 003 ou des 0 en trop
            barcode = barcode.Trim();
            if (barcode.StartsWith("00"))
            {
                if (barcode.Length < 5 || barcode[3] != '0' || barcode[4] != '0')
                {
                    barcode = barcode.Substring(2);
                }
                else
                {
                    barcode = barcode.TrimStart('0');
                }
            }
            return barcode;
        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {
            // The handler stops only when neither the script upload nor the quantity upload has a
            // file.
            if (!FileUploadDBScript.HasFile && !FileUploadQty.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Warning, "Script de la base de donnée", "Fichiers manquant");
                return;
            }

            // Built from all products with a barcode; a later product with the same barcode
            // replaces the earlier entry.
            Dictionary<string, Pos.Shared.Product> productByBarCode = new Dictionary<string, Pos.Shared.Product>();
            foreach (Pos.Shared.Product product in Pos.Shared.Product.FindAll())
            {
                if (!string.IsNullOrWhiteSpace(product.BarCode))
                {
                    productByBarCode[product.BarCode] = product;
                }
                if (product.IdReference != 0)
                {
                    productLookupByRefId[product.IdReference] = product;
                }
            }
            // Lookup products
            Pos.Shared.Tax.GetFederalOnlyTax();
            using (StreamReader reader = new StreamReader(FileUploadDBScript.FileContent, Encoding.UTF8))
            {
                // The first line is read and dropped as the column header.
                string line = reader.ReadLine();
                while (!reader.EndOfStream)
                {
                    line = reader.ReadLine();
                    if (line == null)
                        break;
                    // Fields are read in fixed order with i advanced after each one; a line with
                    // fewer than fifteen tab-separated fields throws an IndexOutOfRangeException.
                    string[] t = line.Split('\t');
                    int i = 0;
                    string barcode = t[i++];
                    string name = t[i++];
                    int idCat = Util.StrToInt(t[i++]);
                    string catDesc = t[i++];
                    int idBrand = Util.StrToInt(t[i++]);
                    string brandDesc = t[i++];
                    int volume = Util.StrToInt(t[i++]);
                    string unit = t[i++];
                    int idConsigne = Util.StrToInt(t[i++]);
                    string consigneDesc = t[i++];
                    int groupCount = Util.StrToInt(t[i++]);
                    // A group count of 1 is stored as 0, so single units carry no reorder group.
                    if (groupCount == 1)
                    {
                        groupCount = 0;
                    }
                    decimal costPrice = Util.StrToDecimal(t[i++]);
                    decimal sellPrice = Util.StrToDecimal(t[i++]);
                    bool isGST = Util.StrToBool(t[i++]);
                    bool isMarketPlace = Util.StrToBool(t[i++]);
                    // Tax code is 'F' when isGST is set and isMarketPlace is not, 'Z' when neither
                    // flag is set, and stays 'S' whenever isMarketPlace is true.
                    char taxCode = 'S';
                    if (isGST && !isMarketPlace)
                    {
                        taxCode = 'F';
                    }
                    else if (!isGST && !isMarketPlace)
                    {
                        taxCode = 'Z';
                    }

                    barcode = TrimBarcode(barcode);
                    // An existing barcode only gets its tax code refreshed, and the rest of the
                    // line is ignored for it.
                    if (productByBarCode.TryGetValue(barcode, out Pos.Shared.Product product))
                    {
                        // Already exist
                        bool modified = false;
                        if (product.TaxCode != taxCode)
                        {
                            product.TaxCode = taxCode;
                            modified = true;
                        }

                        if (modified)
                        {
                            product.Save();
                        }
                        continue;
                    }

                    product = new Pos.Shared.Product(true);
                    product.Barcodes = barcode;
                    product.TitleFr = name;
                    product.IdCategoryDefault = ImportCategoryHelper.GetCategory(catDesc, CategoryType.Default, null);
                    product.IdCategoryBrand = ImportCategoryHelper.GetCategory(brandDesc, CategoryType.Brand, null);
                    product.Volume = volume;
                    if (product.Volume > 0)
                    {
                        product.Unit = Admin.ImportProductHelper.ParseUnit(unit);
                    }
                    product.ReOrderGroupQty = groupCount;
                    // Unit cost is the line's cost divided by the group count through
                    // Util.SafeDivision, rounded to 2 decimals; for example, 24.00 for a group of
                    // 12 gives 2.00.
                    product.CostMaterial = Math.Round(Util.SafeDivision(costPrice, product.ReOrderGroupQty), 2);
                    product.Price = sellPrice;
                    product.TaxCode = taxCode;
                    // A non-zero deposit id adds one unit of the deposit service product as a
                    // sub-item.
                    if (idConsigne != 0 && product.SubItems == null)
                    {
                        product.SubItems = new Dictionary<int, decimal>();
                        product.SubItems.Add(GetConsigneId(idConsigne, consigneDesc), 1);
                    }
                    product.Save();
                    // New products are indexed so later lines and the next two passes can find
                    // them.
                    if (!string.IsNullOrWhiteSpace(barcode))
                    {
                        productByBarCode[barcode] = product;
                    }
                }
            }
            // Lookup parent-child
            bool parentChildStarted = false;

            using (StreamReader reader = new StreamReader(fileUploadFichierParentEnfant.FileContent, Encoding.GetEncoding(1252)))
            {
                int lineNumber = 0;
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    lineNumber++;
                    if (line == null)
                    {
                        break;
                    }
                    // Everything before the title line of the parent-child section is ignored.
                    if (line.Contains("Liste de PLU avec Parent-Enfant"))
                    {
                        parentChildStarted = true;
                        continue;
                    }
                    if (!parentChildStarted)
                    {
                        continue;
                    }
                    // Parent lines must be longer than 27 chars. The barcode is read from index 9
                    // for 14 chars and must be all letters or digits, so spans containing spaces
                    // are skipped.
                    if (line.Length <= 27)
                    {
                        continue;
                    }
                    string barcode = line.Substring(9, 14);
                    if (!IsValidBarcode(barcode))
                    {
                        continue;
                    }
                    barcode = TrimBarcode(barcode);

                    if (!productByBarCode.TryGetValue(barcode, out Pos.Shared.Product parentProduct))
                    {
                        UserMessage.AddMessage(MsgCategory.Error, "Produit parent non trouvé: " + line);
                        continue;
                    }
                    string name = line.Substring(25).Trim();
                    int qty = 0;
                    // Get two empty line!?
                    do
                    {
                        line = reader.ReadLine();
                        lineNumber++;
                    } while (line != null && line.Length <= 70);
                    // The detail line is the first line after the parent that is longer than 70
                    // chars; reaching end of file ends the whole pass.
                    if (line == null)
                    {
                        break;
                    }
                    // Quantity is read from index 62 for 6 chars; a quantity of 0 or 1 makes no
                    // case relation, and the pair is skipped.
                    qty = Util.StrToInt(line.Substring(62, 6));
                    if (qty <= 1)
                    {
                        continue;
                    }

                    // Padding to 86 chars lets Substring(72, 14) work on detail lines shorter than
                    // 86.
                    string childBarcode = line.PadRight(86).Substring(72, 14);
                    childBarcode = TrimBarcode(childBarcode);

                    // A missing child is cloned from the parent with Id 0 and no inventories, so
                    // Save stores it as a new product carrying the child barcode.
                    if (!productByBarCode.TryGetValue(childBarcode, out Pos.Shared.Product childProduct))
                    {
                        // Creer le produit si il n'est pas dans la liste
                        childProduct = Util.Clone(parentProduct);
                        childProduct.Inventories = null;
                        childProduct.Id = 0;
                        childProduct.Barcodes = childBarcode;
                    }
                    // The child records the units per case in Volume, while the parent counts as 1
                    // and points to the child through ReInventoryIdProduct and ReInventoryQty; a
                    // case of 24 gives both Volume and ReInventoryQty 24.
                    childProduct.Volume = qty;
                    childProduct.Unit = Oblelor.BulkUnit.Quantity;
                    childProduct.Save();

                    parentProduct.Volume = 1;
                    parentProduct.Unit = Oblelor.BulkUnit.Quantity;
                    parentProduct.ReInventoryIdProduct = childProduct.Id;
                    parentProduct.ReInventoryQty = qty;
                    parentProduct.Save();
                    this.Response.Write($"#{lineNumber} {parentProduct}<br>{childProduct}");
                }
            }
            // Taire Inventaires

            parentChildStarted = false;
            // parentChildStarted is reused as the flag for the stock report section. All
            // quantities go into one InventoryAdjToSet transaction for the default store, which is
            // saved only at the end.
            Pos.Shared.Transaction transaction = new Pos.Shared.Transaction();
            transaction.Type = Pos.Shared.TransactionType.InventoryAdjToSet;
            transaction.IdStore = Pos.Shared.Settings.Current.IdStoreDefault;
            transaction.Notes = "Importation initiale";
            using (StreamReader reader = new StreamReader(FileUploadQty.FileContent, Encoding.ASCII))
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // Stock lines must be longer than 114 chars and come after the "Inventaire en
                    // main" title; the title line itself only sets the flag.
                    if (parentChildStarted && line.Length > 114)
                    {

                        // Offsets are written as 1-based columns minus 1: barcode at column 9 for
                        // 14 chars, name at column 28 for 30 chars, quantity at column 81 for 6
                        // chars.
                        string barcode = line.Substring(9 - 1, 14);
                        // A barcode span that starts with a space or is fully blank marks a line
                        // that is not a product.
                        if (!barcode.StartsWith(" ") && !string.IsNullOrWhiteSpace(barcode))
                        {
                            // Only all-digit codes get leading zeros normalised; other codes are
                            // only trimmed.
                            if (barcode.All(char.IsDigit))
                            {
                                barcode = TrimBarcode(barcode);
                            }
                            else
                            {
                                barcode = barcode.Trim();
                            }


                            string productName = line.Substring(28 - 1, 30).Trim();
                            decimal qty = Util.StrToDecimal(line.Substring(81 - 1, 6));
                            if (productByBarCode.TryGetValue(barcode, out Pos.Shared.Product product))
                            {
                                // Each found product's quantity is added to the transaction
                                // negated.
                                transaction.AddLine(product, -qty);
                            }
                            else
                            {
                                UserMessage.AddMessage(MsgCategory.Danger, barcode + " " + productName, "Produit non trouvé");
                            }
                        }
                    }
                    else if (line.Contains("Inventaire en main"))
                    {
                        parentChildStarted = true;
                    }
                }
            }
            // Without the stock section title nothing is saved here, although products and
            // parent-child links from the earlier passes are already stored.
            if (!parentChildStarted)
            {
                UserMessage.AddMessage(MsgCategory.Warning, "Le fichier doit contenir le rapport en format TEXTE avec le titre :'Inventaire en main'");
                return;
            }
            transaction.Save();
            UserMessage.AddMessage(MsgCategory.Info, $"Importation de l'inventaire avec {transaction.NbItems} produits");
        }

        /// <summary>
        /// Returns the id of the deposit product for idConsigne, creating a service product when
        /// none has that IdReference. Its price is parsed from consigneDesc starting at index 6,
        /// and its title is built from that price.
        /// </summary>
        private int GetConsigneId(int idConsigne, string consigneDesc)
        {
            if (!productLookupByRefId.TryGetValue(idConsigne, out Pos.Shared.Product productConsigne))
            {
                productConsigne = new Pos.Shared.Product(true);
                productConsigne.Type = Pos.Shared.ProductType.Service;
                productConsigne.Price = Util.StrToDecimal(consigneDesc.Substring(6));
                productConsigne.TitleFr = $"Consigne {productConsigne.Price.ToString()}";
                productConsigne.IdReference = idConsigne;
                productConsigne.Save();
                productLookupByRefId[idConsigne] = productConsigne;
            }
            return productConsigne.Id;
        }

        /// <summary>
        /// Valid means non-blank and made only of letters or digits.
        /// </summary>
        private bool IsValidBarcode(string barcode)
        {
            return !string.IsNullOrWhiteSpace(barcode) && barcode.All(char.IsLetterOrDigit);
        }
    }
}
