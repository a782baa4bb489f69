/*
 * Imports a Square item library, either from an uploaded CSV export or through the Square API
 * wrapper with an API key. The CSV path first loads every existing product that has a reference
 * code into _existingProducts. For each row it finds or creates the product by its "token" column,
 * copies the name, description, category, SKU, price and tax status, and saves it. When a "Current
 * Quantity" column exists, each stock difference becomes a line on one Withdrawal transaction,
 * which is saved once after all rows.
 */
using Pos.Shared;
using System;
using System.Collections.Generic;
using Oblelor;
using WebSite.Admin;

namespace WebSite.Admin.import
{
    /// <summary>
    /// Importer une gestion d'inventaire de Square (https://squareup.com/dashboard/items/library)
    /// </summary>
    public partial class ImportSquare : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // initialise avec la valeur sauvegardée
            if (!IsPostBack)
            {
                // Runs only on the first request, so a key typed before a postback is not
                // overwritten by the stored value.
                txtSquareApikey.Text = Settings.Current.SquareApiKey;
            }

        }

        private void LoadExistingProducts()
        {
            // sauve l'information des produits
            foreach (var p in Product.FindAll(false))
            {
                if (!String.IsNullOrWhiteSpace(p.CodeRef))
                {
                    AddProductToExistingProduct(p);
                }
            }
        }

        private void AddProductToExistingProduct(Product product)
        {
            if (!string.IsNullOrEmpty(product.CodeRef))
                _existingProducts[product.CodeRef] = product;
        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {
            // le fichier
            if (!FileUploadImport.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.ERROR, "Pas de fichier");
                return;
            }

            LoadExistingProducts();

            using (var streamReader = new System.IO.StreamReader(FileUploadImport.FileContent, System.Text.Encoding.UTF8, true))
            using (LumenWorks.Framework.IO.Csv.CsvReader reader = new LumenWorks.Framework.IO.Csv.CachedCsvReader(streamReader, true))
            {

                // Stays -1 when no header starts with "Current Quantity", which turns off stock
                // adjustments; the first matching header is used.
                int colCurrentQuantity = -1;
                var headers = reader.GetFieldHeaders();
                for (int i = 0; i < headers.Length; i++)
                {
                    var h = headers[i];
                    if (h.StartsWith("Current Quantity"))
                    {
                        colCurrentQuantity = i;
                        break;
                    }
                }

                // ajustement de l'item
                var transaction = new Transaction();
                transaction.Type = TransactionType.Withdrawal;
                transaction.IdStore = Settings.Current.IdStore;

                // nombre de entrées
                int count = 0;
                // Rows are read in file order, and lastDescription and lastIdCategory carry values
                // forward from the preceding row.
                string lastDescription = null;

                int lastIdCategory = 0;

                while (reader.ReadNextRecord())
                {
                    string code = reader["token"];

                    Product p;
                    if (!_existingProducts.TryGetValue(code, out p))
                    {
                        p = new Product(true);
                        p.CodeRef = code;
                    }

                    p.TitleFr = reader["Item Name"];
                    p.DescriptionFr = reader["Description"];

                    // Copie la description du produit précédent
                    if (String.IsNullOrWhiteSpace(p.DescriptionFr))
                    {
                        // Example: if row 1 has description "X" and row 2 is blank, row 2 is saved
                        // with "X", and a third blank row also gets "X".
                        p.DescriptionFr = lastDescription;
                    }

                    lastDescription = p.DescriptionFr;

                    // categorie
                    if (reader.HasColumn("Category"))
                    {
                        p.IdCategoryDefault = ImportProductHelper.GetCategoryOrCreated(reader["Category"]).Id;

                        // When the resolved category id is 1, the previous row's category id is
                        // used instead; on the first row that value is 0.
                        if (p.IdCategoryDefault == 1)
                            p.IdCategoryDefault = lastIdCategory;
                        
                        lastIdCategory = p.IdCategoryDefault;
                    }


                    p.Barcodes = reader["SKU"];

                    // le prix est avant taxe après le changement https://support.squareup.com/hc/en-us/articles/202443636-Seamless-Tax-Calculation
                    p.Price = Util.StrToDecimal(reader["Price"], true);

                    // produit sans taxe
                    if (reader["Tax - TPS (5%)"] != "Y" && reader["Tax - TVQ (9.975%)"] != "Y")
                        p.TaxCode = 'Z';


                    // Saving comes before the quantity step, which compares the file's quantity
                    // with p.InStock after the save.
                    p.Save(sqlConnection: null, transaction: null);

                    // si on utilise l'inventaire, fait la transcation pour faire un ajustement de quantité
                    if (colCurrentQuantity != -1)
                    {
                        decimal inStockNew = Util.StrToDecimal(reader[colCurrentQuantity]);
                        // Example: a file quantity of 10 against a stock of 7 gives diff 3 and a
                        // line of -3 on the Withdrawal transaction; a file quantity of 5 against 7
                        // gives a line of 2.
                        decimal diff = inStockNew - p.InStock;

                        if (diff != 0)
                        {
                            transaction.AddLine(p, -diff);
                        }
                    }

                    count++;
                }

                // The count covers every row read, and the message is added before the transaction
                // is saved.
                UserMessage.AddMessage(MsgCategory.INFO, String.Format("Sauvegarde de {0} produits", count));

                if (transaction.Lines.Count > 0)
                    transaction.Save();
            }
        }

        protected void cmdImportViaApiKey_Click(object sender, EventArgs e)
        {
            // The key is assigned to the settings before the wrapper is created, and the check
            // boxes choose what the wrapper imports.
            Settings.Current.SquareApiKey = txtSquareApikey.Text;
            Gateway.Square.SquareWrapper square = new Gateway.Square.SquareWrapper();

            square.ImportProducts(chkImportNew.Checked, chkUpdate.Checked, chkImportTitle.Checked, chkImportPhotos.Checked, chkImportInventory.Checked);
        }

        private readonly Dictionary<string, Product> _existingProducts = new Dictionary<string, Product>();
    }
}
