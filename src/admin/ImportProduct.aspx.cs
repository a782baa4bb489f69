/*
 * Imports products from an uploaded delimited text file into the catalogue, driven by three button
 * clicks. cmdUpload_Click saves the upload to a temp file whose path is kept in session. It then
 * shows the first record with a guessed target property and attribute for each of up to 29
 * columns, which the user can change. cmdImport_Click turns every mapped property into a column
 * index through GetColumnIndexFor, indexes the existing products by code, barcode, reference,
 * supplier code and title, then matches each row and hands it to CreateOrUpdateProduct or
 * AddInventoryOnly. These row helpers share per-request state kept on the page: column indexes,
 * _templateValues for parent/variant rows, _dirty, and the added, updated and skipped lists that
 * become the closing messages.
 */
using Common;
using Oblelor;
using Oblelor.Common;
using Oblelor.Database;
using Oblelor.Import;
using LumenWorks.Framework.IO.Csv;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WebSite.Admin.import;

namespace WebSite.Admin
{
    /// <summary>
    /// A new page instance serves every request, so the dictionaries, lists and column indexes
    /// below start empty on each postback. Only the session-held file path and the control values
    /// survive from one step to the next.
    /// </summary>
    public class ImportProduct : AdminPage
    {
        /// <summary>
        /// Session key holding the temp file path written by cmdUpload_Click. Page_PreRender uses
        /// its presence to choose the visible step, and OpenFileUploaded, cmdDuplicate_Click and
        /// cmdRestart_Click read the path from it.
        /// </summary>
        private const string ImportFile = "ImportProduct";

        /// <summary>
        /// Canonical property names offered in the mapping dropdowns. GetColumnIndexFor compares a
        /// dropdown's selected value with the string it is given, so the literals passed in
        /// cmdImport_Click must equal these values exactly; for example "Cat2" here and
        /// GetColumnIndexFor("Cat2") there.
        /// </summary>
        public const string CatId = "CatId";

        public const string Cat2 = "Cat2";

        public const string Cat3 = "Cat3";

        public const string Title2 = "Title2";

        public const string Title3 = "Title3";

        public const string Categories = "Categories";

        public const string CategoryEn = "CategoryEn";

        public const string Image = "Image";

        public const string Image2 = "Image2";

        public const string Image3 = "Image3";

        public const string MatrixId = "MatrixId";

        public const string MatrixDimension1 = "MatrixDimension1";

        public const string MatrixDimension2 = "MatrixDimension2";

        public const string MatrixDimension3 = "MatrixDimension3";

        /// <summary>
        /// The cell under the column mapped to Type is compared with "variable" in cmdImport_Click
        /// and with "variation" in CreateOrUpdateProduct to tell parent rows from variant rows.
        /// </summary>
        public const string ColProductType = "Type";

        public const string ColSupplier = "Fournisseur";

        public const string ColDescription2 = "Description2";

        public const string ColVolume = "Volume";

        public const string ColUnit = "Unit";

        public const string ColVolumeAndUnit = "Volume + Unit";

        public const string ColBulkPercentage = "% Profit Bulk";

        public const string ColBulk = "Vrac";

        public const string ColPriceUnit = "Prix unitaire";

        /// <summary>
        /// Canonical name of the sub-item column; cmdImport_Click passes the same literal to
        /// GetColumnIndexFor, so both must stay identical, accents included.
        /// </summary>
        public const string ColProduitAjouterFacturature = "Produit à ajouter à la facture / consigne";

        /// <summary>
        /// Computed on every access, so the label follows whatever Translation.GetText returns for
        /// TextField1 at that moment. The Fr and En variants append a suffix and are the canonical
        /// names that MapGenericTextFields registers and cmdImport_Click looks up.
        /// </summary>
        public static string ColGeneric1 => "Champs générique (" + Pos.Shared.Translation.GetText("TextField1") + ")";

        public static string ColGeneric1Fr => ColGeneric1 + " fr";

        public static string ColGeneric1En => ColGeneric1 + " en";

        public static string ColGeneric2 => "Champs générique (" + Pos.Shared.Translation.GetText("TextField2") + ")";

        public static string ColGeneric2Fr => ColGeneric2 + " fr";

        public static string ColGeneric2En => ColGeneric2 + " en";

        public static string ColGeneric3 => "Champs générique (" + Pos.Shared.Translation.GetText("TextField3") + ")";

        public static string ColGeneric3Fr => ColGeneric3 + " fr";

        public static string ColGeneric3En => ColGeneric3 + " en";

        /// <summary>
        /// Maps a header alias to a canonical property name, comparing keys case-insensitively
        /// under the current culture. MappingField rebuilds it on every request; BindPropertyList
        /// reads both its keys, to preselect, and its distinct values, to fill the dropdowns.
        /// </summary>
        private readonly Dictionary<string, string> _fieldMapping = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Reception transactions built by AddInventoryOnly, one for each run of consecutive rows
        /// that share a date. They are saved together only at the end of cmdImport_Click, and only
        /// when inventory-only import is selected.
        /// </summary>
        private readonly List<Transaction> _lstTrans = new List<Transaction>();

        /// <summary>
        /// Dimension attribute ids recorded from each matrix parent row, keyed by its MatrixId.
        /// Child rows that come later with the same MatrixId use these ids to set their attribute
        /// values.
        /// </summary>
        private Dictionary<int, MatrixDimensions> _attributesMatrixCache = new Dictionary<int, MatrixDimensions>();

        /// <summary>
        /// Every attribute that has a French name, keyed by that name case-insensitively; filled at
        /// the start of cmdImport_Click while _attribDisplayOrder is computed.
        /// </summary>
        private Dictionary<string, Attribut> _attributesCache = new Dictionary<string, Attribut>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Titles of the products saved as new (_productsAdded), saved as existing
        /// (_productsUpdated), and of rows or products rejected or left unchanged
        /// (_productsSkipped). Each non-empty list becomes one message at the end of
        /// cmdImport_Click.
        /// </summary>
        private readonly List<string> _productsAdded = new List<string>();

        private readonly List<string> _productsUpdated = new List<string>();

        private readonly List<string> _productsSkipped = new List<string>();

        /// <summary>
        /// Cells remembered from a parent row, keyed by column index.
        /// ReaderValueFromReaderOrTemplate falls back to them when a later row's cell is blank and
        /// a matrix option is checked. Each new parent overwrites the entries for the columns it
        /// stores.
        /// </summary>
        private Dictionary<int, string> _templateValues = new Dictionary<int, string>();

        /// <summary>
        /// Ids of existing products that some row matched. The post-pass in cmdImport_Click deletes
        /// or zeroes only the products missing from this set.
        /// </summary>
        public readonly HashSet<int> ProductProcessed = new HashSet<int>();

        /// <summary>
        /// Products returned by CreateOrUpdateProduct in the matching modes other than supplier
        /// code. The bulk grouping pass works on this list only.
        /// </summary>
        private List<Product> _productCreatedOrUpdated = new List<Product>();

        /// <summary>
        /// The 29 attribute dropdowns in column order, filled by MappingField. Index j pairs with
        /// file column j when CreateOrUpdateProduct sets attribute values.
        /// </summary>
        private readonly List<DropDownList> ctrlAttributes = new List<DropDownList>();

        private WebClient _webClient = new WebClient();

        /// <summary>
        /// Positive unit price read from the "Prix unitaire" column, keyed by product id. The
        /// grouping pass copies it to the reference product of a title group.
        /// </summary>
        private Dictionary<int, decimal> _priceUnitLookup = new Dictionary<int, decimal>();

        /// <summary>
        /// Database used for attribute queries and handed to _importHelper. Field initializers run
        /// before the constructor body, so it is already set when the constructor uses it.
        /// </summary>
        private IDatabase _db = GlobalDb.DefaultNotNull;

        /// <summary>
        /// Inventory held back from products that have a volume and are not the bulk reference,
        /// when chkBulkAssignInventoryToReferenceUnit is checked. Keyed by the product object, so
        /// the grouping pass can find the quantity of the group's largest member.
        /// </summary>
        private Dictionary<Product, decimal> _inventoryPerTitleBulk = new Dictionary<Product, decimal>();

        /// <summary>
        /// step1 holds the upload form and step2 holds the mapping and import form; Page_PreRender
        /// shows exactly one of the two.
        /// </summary>
        protected HtmlGenericControl step1;

        protected System.Web.UI.WebControls.FileUpload file;

        protected CheckBox chkMatrixAcomba;

        protected CheckBox chkMatrixWooCommerce;

        protected TextBox txtDelimiter;

        protected Button cmdUpload;

        protected HtmlGenericControl step2;

        protected Button cmdRestart;

        /// <summary>
        /// Each numbered group txtFieldN, txtHeaderN, lstFieldN and lstAttribN describes file
        /// column N-1: the first record's value, the header text, the chosen property and the
        /// chosen attribute.
        /// </summary>
        protected TextBox txtField1;

        protected TextBox txtHeader1;

        protected DropDownList lstField1;

        protected DropDownList lstAttrib1;

        protected TextBox txtField2;

        protected TextBox txtHeader2;

        protected DropDownList lstField2;

        protected DropDownList lstAttrib2;

        protected TextBox txtField3;

        protected TextBox txtHeader3;

        protected DropDownList lstField3;

        protected DropDownList lstAttrib3;

        protected TextBox txtField4;

        protected TextBox txtHeader4;

        protected DropDownList lstField4;

        protected DropDownList lstAttrib4;

        protected TextBox txtField5;

        protected TextBox txtHeader5;

        protected DropDownList lstField5;

        protected DropDownList lstAttrib5;

        protected TextBox txtField6;

        protected TextBox txtHeader6;

        protected DropDownList lstField6;

        protected DropDownList lstAttrib6;

        protected TextBox txtField7;

        protected TextBox txtHeader7;

        protected DropDownList lstField7;

        protected DropDownList lstAttrib7;

        protected TextBox txtField8;

        protected TextBox txtHeader8;

        protected DropDownList lstField8;

        protected DropDownList lstAttrib8;

        protected TextBox txtField9;

        protected TextBox txtHeader9;

        protected DropDownList lstField9;

        protected DropDownList lstAttrib9;

        protected TextBox txtField10;

        protected TextBox txtHeader10;

        protected DropDownList lstField10;

        protected DropDownList lstAttrib10;

        protected TextBox txtField11;

        protected TextBox txtHeader11;

        protected DropDownList lstField11;

        protected DropDownList lstAttrib11;

        protected TextBox txtField12;

        protected TextBox txtHeader12;

        protected DropDownList lstField12;

        protected DropDownList lstAttrib12;

        protected TextBox txtField13;

        protected TextBox txtHeader13;

        protected DropDownList lstField13;

        protected DropDownList lstAttrib13;

        protected TextBox txtField14;

        protected TextBox txtHeader14;

        protected DropDownList lstField14;

        protected DropDownList lstAttrib14;

        protected TextBox txtField15;

        protected TextBox txtHeader15;

        protected DropDownList lstField15;

        protected DropDownList lstAttrib15;

        protected TextBox txtField16;

        protected TextBox txtHeader16;

        protected DropDownList lstField16;

        protected DropDownList lstAttrib16;

        protected TextBox txtField17;

        protected TextBox txtHeader17;

        protected DropDownList lstField17;

        protected DropDownList lstAttrib17;

        protected TextBox txtField18;

        protected TextBox txtHeader18;

        protected DropDownList lstField18;

        protected DropDownList lstAttrib18;

        protected TextBox txtField19;

        protected TextBox txtHeader19;

        protected DropDownList lstField19;

        protected DropDownList lstAttrib19;

        protected TextBox txtField20;

        protected TextBox txtHeader20;

        protected DropDownList lstField20;

        protected DropDownList lstAttrib20;

        protected TextBox txtField21;

        protected TextBox txtHeader21;

        protected DropDownList lstField21;

        protected DropDownList lstAttrib21;

        protected TextBox txtField22;

        protected TextBox txtHeader22;

        protected DropDownList lstField22;

        protected DropDownList lstAttrib22;

        protected TextBox txtField23;

        protected TextBox txtHeader23;

        protected DropDownList lstField23;

        protected DropDownList lstAttrib23;

        protected TextBox txtField24;

        protected TextBox txtHeader24;

        protected DropDownList lstField24;

        protected DropDownList lstAttrib24;

        protected TextBox txtField25;

        protected TextBox txtHeader25;

        protected DropDownList lstField25;

        protected DropDownList lstAttrib25;

        protected TextBox txtField26;

        protected TextBox txtHeader26;

        protected DropDownList lstField26;

        protected DropDownList lstAttrib26;

        protected TextBox txtField27;

        protected TextBox txtHeader27;

        protected DropDownList lstField27;

        protected DropDownList lstAttrib27;

        protected TextBox txtField28;

        protected TextBox txtHeader28;

        protected DropDownList lstField28;

        protected DropDownList lstAttrib28;

        protected TextBox txtField29;

        protected TextBox txtHeader29;

        protected DropDownList lstField29;

        protected DropDownList lstAttrib29;

        /// <summary>
        /// When checked, matched rows only add reception lines through AddInventoryOnly, and no
        /// product is created or changed by the rows.
        /// </summary>
        protected CheckBox chkImportInventory;

        protected CheckBox chkDeleteTransactions;

        protected CheckBox chkDoNotImportIfInventoryIs0;

        protected CheckBox chkBulkAssignInventoryToReferenceUnit;

        protected CheckBox chkCodeBarCodeMixed;

        protected CheckBox chkInventoryReset;

        protected CheckBox chkDeleteProductNotImported;

        /// <summary>
        /// Matching mode by index: 0 code and barcode, 1 reference id, 2 supplier code, 3 barcode
        /// only, 4 French title. cmdImport_Click branches on SelectedIndex, so the list's item
        /// order must stay in step with those branches.
        /// </summary>
        protected DropDownList lstMatchBy;

        protected CheckBox chkIfNotFoundImport;

        protected TextBox txtIfNotFoundImportIn;

        protected CheckBox chkUpdateExisting;

        protected Button cmdImport;

        protected DropDownList lstStore;

        protected Button cmdDuplicate;

        /// <summary>
        /// Column index of each property, set through GetColumnIndexFor in cmdImport_Click; iCode
        /// and iBarCode are also set in cmdDuplicate_Click. A value of -1 means no column is mapped
        /// to that property.
        /// </summary>
        private int iDateCreated;

        private int iCode;

        private int iBarCode;

        private int iRef;

        private int iTitle;

        private int iTitle2;

        private int iTitle3;

        private int iTitleEn;

        private int iBrand;

        private int iSupplier;

        private int iPrice;

        private int iPriceLiquidation;

        private int iCost;

        private int iPercentageProfit;

        private int iPerItemShippingCost;

        private int iNoteInternal;

        private int iTaxCode;

        private int iIdReference;

        private int iCategory;

        private int iCategoryEn;

        private int iCategories;

        private int iCat2;

        private int iCat3;

        private int iDescription;

        private int iDescriptionEn;

        private int iDescription2;

        private int iInventory;

        private int iCodeSupplier;

        private int iImage;

        private int iImage2;

        private int iImage3;

        private int iStatus;

        private int iQtyMin;

        private int iQtyMax;

        private int iSubItem;

        private int iGeneric1Fr;

        private int iGeneric2Fr;

        private int iGeneric3Fr;

        private int iGeneric1En;

        private int iGeneric2En;

        private int iGeneric3En;

        private int iVolume;

        private int iUnit;

        private int iVolumeAndUnit;

        private int iBulkPercentage;

        private int iBulk;

        private int iPriceUnit;

        private int iMatrixId;

        private int iMatrixDimension1;

        private int iMatrixDimension2;

        private int iMatrixDimension3;

        private int iType;

        /// <summary>
        /// Set by Pro_PropertyChanged, by category additions and by picture additions during one
        /// CreateOrUpdateProduct call. It is reset at the start of each call and is one of the
        /// reasons to save.
        /// </summary>
        private bool _dirty;

        /// <summary>
        /// Point of sale id given to reception transactions. AddInventoryOnly looks it up the first
        /// time it is needed in a request; 0 means it has not been looked up yet.
        /// </summary>
        private int _idPos;

        /// <summary>
        /// Category that new products are placed in and that category paths start from. It is 1
        /// unless txtIfNotFoundImportIn names a category.
        /// </summary>
        private int _idCategoryImportByDefault;

        /// <summary>
        /// One above the highest DisplayOrder among the attributes with a French name, computed at
        /// the start of cmdImport_Click.
        /// </summary>
        private int _attribDisplayOrder;

        private Oblelor.Import.ImportHelper _importHelper;

        /// <summary>
        /// The selected store id parsed by Util.StrToInt, or Settings.IdStoreDefault when no store
        /// is selected. Inventory reads and writes and new transactions all use it.
        /// </summary>
        private int IdStore
        {
            get
            {
                if (lstStore.SelectedIndex != -1)
                {
                    return Util.StrToInt(lstStore.SelectedValue, 0);
                }
                return Settings.IdStoreDefault;
            }
        }

        public ImportProduct()
        {
            // Built once per page instance; the helper resolves attribute ids and sets attribute
            // values for the matrix and attribute-column steps in CreateOrUpdateProduct.
            _importHelper = new Oblelor.Import.ImportHelper(_db);
        }

        /// <summary>
        /// Builds the alias table and the attribute dropdown list for this request. Aliases are
        /// added with Add, so two keys equal under the case-insensitive comparer make it throw; for
        /// example, adding "code" after "Code" would fail.
        /// </summary>
        private void MappingField()
        {
            _fieldMapping.Add("Code", "Code");
            _fieldMapping.Add("style", "Code");
            _fieldMapping.Add("Code produit", "Code");
            _fieldMapping.Add("UGS", "Code");
            _fieldMapping.Add("ProductSKU", "Code");
            _fieldMapping.Add("NoItem", "Code");
            _fieldMapping.Add("DateCreated", "DateCreated");
            _fieldMapping.Add("Date Creation", "DateCreated");
            _fieldMapping.Add("Date Created", "DateCreated");
            _fieldMapping.Add("Date create", "DateCreated");
            _fieldMapping.Add("Date", "DateCreated");
            _fieldMapping.Add("TitleFr", "TitleFr");
            _fieldMapping.Add("Titre", "TitleFr");
            _fieldMapping.Add("Title", "TitleFr");
            _fieldMapping.Add("Titrefr", "TitleFr");
            _fieldMapping.Add("Titre fr", "TitleFr");
            _fieldMapping.Add("Title1", "TitleFr");
            _fieldMapping.Add("Titre francais", "TitleFr");
            _fieldMapping.Add("Nom", "TitleFr");
            _fieldMapping.Add("Name", "TitleFr");
            _fieldMapping.Add("ProductName", "TitleFr");
            _fieldMapping.Add("Nom du produit", "TitleFr");
            _fieldMapping.Add("Nom produit", "TitleFr");
            _fieldMapping.Add("Description", "TitleFr");
            _fieldMapping.Add("TitleEn", "TitleEn");
            _fieldMapping.Add("Titre anglais", "TitleEn");
            _fieldMapping.Add("Titreen", "TitleEn");
            _fieldMapping.Add("Titre en", "TitleEn");
            // The constant itself is also registered as an alias, so a file header equal to the
            // canonical name maps to that name.
            _fieldMapping.Add(ColBulk, ColBulk);
            _fieldMapping.Add(Title2, Title2);
            _fieldMapping.Add("titre2", Title2);
            _fieldMapping.Add(Title3, Title3);
            _fieldMapping.Add("titre3", Title3);
            _fieldMapping.Add("CategoryStr", "CategoryStr");
            _fieldMapping.Add("Categorie", "CategoryStr");
            _fieldMapping.Add("Category", "CategoryStr");
            _fieldMapping.Add("Dep. Name", "CategoryStr");
            _fieldMapping.Add("cat1", "CategoryStr");
            _fieldMapping.Add("cat-1", "CategoryStr");
            _fieldMapping.Add("cat", "CategoryStr");
            _fieldMapping.Add("Dept. Name", "CategoryStr");
            _fieldMapping.Add("Categorie FR", "CategoryStr");
            _fieldMapping.Add("ProductCategory", "CategoryStr");
            _fieldMapping.Add("Groupe", "CategoryStr");
            _fieldMapping.Add("Division", "CategoryStr");
            _fieldMapping.Add(CategoryEn, CategoryEn);
            _fieldMapping.Add("Categorie ENG", CategoryEn);
            _fieldMapping.Add(Cat2, Cat2);
            _fieldMapping.Add("cat-2", Cat2);
            _fieldMapping.Add("sub dept name", Cat2);
            _fieldMapping.Add("Sub Dept. Name", Cat2);
            _fieldMapping.Add("SousCategorie", Cat2);
            _fieldMapping.Add("sous cat", Cat2);
            _fieldMapping.Add(Cat3, Cat3);
            _fieldMapping.Add("cat-3", Cat3);
            _fieldMapping.Add("Description web fr", "Description");
            _fieldMapping.Add("ProductDetailedDescription", "Description");
            _fieldMapping.Add("DescriptionEn", "DescriptionEn");
            _fieldMapping.Add("Description web en", "DescriptionEn");
            _fieldMapping.Add(ColDescription2, ColDescription2);
            _fieldMapping.Add("Description courte", ColDescription2);
            _fieldMapping.Add("Price", "Price");
            _fieldMapping.Add("Prix Vente", "Price");
            _fieldMapping.Add("Selling Price", "Price");
            _fieldMapping.Add("Current Selling Price", "Price");
            _fieldMapping.Add("sell Price", "Price");
            _fieldMapping.Add("prix", "Price");
            _fieldMapping.Add("Tarif regulier", "Price");
            _fieldMapping.Add("ProductSalePrice", "Price");
            _fieldMapping.Add("Prix non-membre", "Price");
            _fieldMapping.Add("Prix #1", "Price");
            _fieldMapping.Add("Prix#1", "Price");
            _fieldMapping.Add("PrixRegulier", "Price");
            _fieldMapping.Add("Vendant", "Price");
            _fieldMapping.Add("PRIX DE VENTE", "Price");
            _fieldMapping.Add("PriceLiquidation", "PriceLiquidation");
            _fieldMapping.Add("Tarif promo", "PriceLiquidation");
            _fieldMapping.Add("CostMaterial", "CostMaterial");
            _fieldMapping.Add("Prix d'Achat", "CostMaterial");
            _fieldMapping.Add("Cost", "CostMaterial");
            _fieldMapping.Add("Current Cost", "CostMaterial");
            _fieldMapping.Add("CUR Cost", "CostMaterial");
            _fieldMapping.Add("cout", "CostMaterial");
            _fieldMapping.Add("AVG_COST", "CostMaterial");
            _fieldMapping.Add("Prix coutant", "CostMaterial");
            _fieldMapping.Add("ProductListPrice", "CostMaterial");
            _fieldMapping.Add("Coutant", "CostMaterial");
            _fieldMapping.Add("coutant caisse", "CostMaterial");
            _fieldMapping.Add("ProfitPercentage", "ProfitPercentage");
            _fieldMapping.Add("MARGE %", "ProfitPercentage");
            _fieldMapping.Add("marge % caisse", "ProfitPercentage");
            _fieldMapping.Add("BarCode", "BarCode");
            _fieldMapping.Add("Ucp", "BarCode");
            _fieldMapping.Add("Upc", "BarCode");
            _fieldMapping.Add("CUP", "BarCode");
            _fieldMapping.Add("SKU", "BarCode");
            _fieldMapping.Add("Upc1", "BarCode");
            _fieldMapping.Add("CODE UPC", "BarCode");
            _fieldMapping.Add("P.L.U.", "BarCode");
            _fieldMapping.Add("code barre", "BarCode");
            _fieldMapping.Add("IdCategoryBrand", "IdCategoryBrand");
            _fieldMapping.Add("Manufacturier", "IdCategoryBrand");
            _fieldMapping.Add("Brand", "IdCategoryBrand");
            _fieldMapping.Add("Marque", "IdCategoryBrand");
            _fieldMapping.Add("no marque", "IdCategoryBrand");
            _fieldMapping.Add(ColSupplier, ColSupplier);
            _fieldMapping.Add("IdCategorySupplier", ColSupplier);
            _fieldMapping.Add("Supplier Name", ColSupplier);
            _fieldMapping.Add("supplierID", ColSupplier);
            _fieldMapping.Add("supplier", ColSupplier);
            _fieldMapping.Add("Distributeur", ColSupplier);
            _fieldMapping.Add("NoteInternal", "NoteInternal");
            _fieldMapping.Add("Note Interne", "NoteInternal");
            _fieldMapping.Add("TaxCode", "TaxCode");
            _fieldMapping.Add("Tax", "TaxCode");
            _fieldMapping.Add("Taxe", "TaxCode");
            _fieldMapping.Add("Classe TVA", "TaxCode");
            _fieldMapping.Add("IdReference", "IdReference");
            _fieldMapping.Add("Id", "IdReference");
            _fieldMapping.Add("#Item", "IdReference");
            _fieldMapping.Add("Item", "IdReference");
            _fieldMapping.Add("No Article", "IdReference");
            _fieldMapping.Add("ProductID", "IdReference");
            _fieldMapping.Add("InStock", "InStock");
            _fieldMapping.Add("Qty on hand", "InStock");
            _fieldMapping.Add("in stock", "InStock");
            _fieldMapping.Add("Qty", "InStock");
            _fieldMapping.Add("qte", "InStock");
            _fieldMapping.Add("inv", "InStock");
            _fieldMapping.Add("quan", "InStock");
            _fieldMapping.Add("Qte inventaire", "InStock");
            _fieldMapping.Add("Quantité inventaire", "InStock");
            _fieldMapping.Add("ProductQuantityInStock", "InStock");
            _fieldMapping.Add("Quantite en inventaire", "InStock");
            _fieldMapping.Add("Stock", "InStock");
            _fieldMapping.Add("En Main", "InStock");
            _fieldMapping.Add("QtyMin", "QtyMin");
            _fieldMapping.Add("Qte Min", "QtyMin");
            _fieldMapping.Add("Qty Min", "QtyMin");
            _fieldMapping.Add("QtyMax", "QtyMax");
            _fieldMapping.Add("Qte Max", "QtyMax");
            _fieldMapping.Add("Qty Max", "QtyMax");
            _fieldMapping.Add("CodeSupplier", "CodeSupplier");
            _fieldMapping.Add("code supplier", "CodeSupplier");
            _fieldMapping.Add("supplier code", "CodeSupplier");
            _fieldMapping.Add("code fournisseur", "CodeSupplier");
            _fieldMapping.Add("No Fournisseur", "CodeSupplier");
            _fieldMapping.Add(Image, Image);
            _fieldMapping.Add("ProductLargeImage", Image);
            _fieldMapping.Add("Images", Image);
            _fieldMapping.Add(Image2, Image2);
            _fieldMapping.Add("imageextra", Image2);
            _fieldMapping.Add(Image3, Image3);
            _fieldMapping.Add(Categories, Categories);
            _fieldMapping.Add("Categorie(s)", Categories);
            _fieldMapping.Add("Status", "Status");
            _fieldMapping.Add("PerItemShippingCost", "PerItemShippingCost");
            _fieldMapping.Add("ProductPerItemShippingCost", "PerItemShippingCost");
            _fieldMapping.Add(ColVolume, ColVolume);
            _fieldMapping.Add("format", ColVolume);
            _fieldMapping.Add("Format Caisse", ColVolume);
            _fieldMapping.Add("Unite", ColUnit);
            _fieldMapping.Add(ColUnit, ColUnit);
            _fieldMapping.Add(ColVolumeAndUnit, ColVolumeAndUnit);
            _fieldMapping.Add(ColPriceUnit, ColPriceUnit);
            _fieldMapping.Add(ColBulkPercentage, ColBulkPercentage);
            _fieldMapping.Add("Marge % vrac", ColBulkPercentage);
            // Generic text field aliases depend on translations, so they are registered through
            // the indexer in their own method rather than with Add.
            MapGenericTextFields();
            _fieldMapping.Add(MatrixId, MatrixId);
            _fieldMapping.Add(MatrixDimension1, MatrixDimension1);
            _fieldMapping.Add("Dimension 1", MatrixDimension1);
            _fieldMapping.Add(MatrixDimension2, MatrixDimension2);
            _fieldMapping.Add("Dimension 2", MatrixDimension2);
            _fieldMapping.Add(MatrixDimension3, MatrixDimension3);
            _fieldMapping.Add("Dimension 3", MatrixDimension3);
            _fieldMapping.Add(ColProductType, ColProductType);
            _fieldMapping.Add(ColProduitAjouterFacturature, ColProduitAjouterFacturature);
            // Adds an accent-free copy of each alias that has accents, so "Quantité inventaire" is
            // also found as "Quantite inventaire". The indexer is used, so a copy equal to an
            // existing key overwrites it instead of throwing. Keys are copied to an array first
            // because the loop writes to the dictionary.
            foreach (string key in _fieldMapping.Keys.ToArray())
            {
                string plainKey = key.StripAccent();
                if (plainKey != null && plainKey != key)
                {
                    _fieldMapping[plainKey] = _fieldMapping[key];
                }
            }
            // Order matters: position j of ctrlAttributes is paired with file column j when
            // attribute values are set.
            ctrlAttributes.Add(lstAttrib1);
            ctrlAttributes.Add(lstAttrib2);
            ctrlAttributes.Add(lstAttrib3);
            ctrlAttributes.Add(lstAttrib4);
            ctrlAttributes.Add(lstAttrib5);
            ctrlAttributes.Add(lstAttrib6);
            ctrlAttributes.Add(lstAttrib7);
            ctrlAttributes.Add(lstAttrib8);
            ctrlAttributes.Add(lstAttrib9);
            ctrlAttributes.Add(lstAttrib10);
            ctrlAttributes.Add(lstAttrib11);
            ctrlAttributes.Add(lstAttrib12);
            ctrlAttributes.Add(lstAttrib13);
            ctrlAttributes.Add(lstAttrib14);
            ctrlAttributes.Add(lstAttrib15);
            ctrlAttributes.Add(lstAttrib16);
            ctrlAttributes.Add(lstAttrib17);
            ctrlAttributes.Add(lstAttrib18);
            ctrlAttributes.Add(lstAttrib19);
            ctrlAttributes.Add(lstAttrib20);
            ctrlAttributes.Add(lstAttrib21);
            ctrlAttributes.Add(lstAttrib22);
            ctrlAttributes.Add(lstAttrib23);
            ctrlAttributes.Add(lstAttrib24);
            ctrlAttributes.Add(lstAttrib25);
            ctrlAttributes.Add(lstAttrib26);
            ctrlAttributes.Add(lstAttrib27);
            ctrlAttributes.Add(lstAttrib28);
            ctrlAttributes.Add(lstAttrib29);
        }

        /// <summary>
        /// Registers the three generic text fields. The bare label ColGenericN maps to the French
        /// column. The names GetText returns for true and for false map to the French and English
        /// columns through the indexer, so a translation equal to an earlier alias overwrites it.
        /// Each canonical name also maps to itself.
        /// </summary>
        private void MapGenericTextFields()
        {
            string column = ColGeneric1Fr;
            _fieldMapping.Add(ColGeneric1, column);
            _fieldMapping[Pos.Shared.Translation.GetText("TextField1", true)] = column;
            _fieldMapping.Add(column, column);
            column = ColGeneric1En;
            _fieldMapping[Pos.Shared.Translation.GetText("TextField1", false)] = column;
            _fieldMapping.Add(column, column);
            column = ColGeneric2Fr;
            _fieldMapping.Add(ColGeneric2, column);
            _fieldMapping[Pos.Shared.Translation.GetText("TextField2", true)] = column;
            _fieldMapping.Add(column, column);
            column = ColGeneric2En;
            _fieldMapping[Pos.Shared.Translation.GetText("TextField2", false)] = column;
            _fieldMapping.Add(column, column);
            column = ColGeneric3Fr;
            _fieldMapping.Add(ColGeneric3, column);
            _fieldMapping[Pos.Shared.Translation.GetText("TextField3", true)] = column;
            _fieldMapping.Add(column, column);
            column = ColGeneric3En;
            _fieldMapping[Pos.Shared.Translation.GetText("TextField3", false)] = column;
            _fieldMapping.Add(column, column);
        }

        /// <summary>
        /// Checks the CategoryEdit permission, then rebuilds the mapping on every request,
        /// postbacks included, because the click handlers rely on _fieldMapping and ctrlAttributes.
        /// The store list is filled only on the first load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            WebSite.SessionVariable.EnsurePermission(Permission.CategoryEdit);
            MappingField();
            if (!base.IsPostBack)
            {
                foreach (Store store in Db.Stores.ActiveStores)
                {
                    lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
                }
            }
        }

        /// <summary>
        /// Shows the mapping step whenever a file path is in session and the upload step otherwise.
        /// Running at PreRender lets it reflect an upload or restart done by a click handler in the
        /// same request.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            bool hasFile = base.Session[ImportFile] != null;
            step2.Visible = hasFile;
            step1.Visible = !hasFile;
        }

        /// <summary>
        /// Only the first character of the text box is used, so "; ," gives ';'. An empty box gives
        /// a tab.
        /// </summary>
        public char Delimiter
        {
            get
            {
                char result = '\t';
                if (txtDelimiter.Text.Length > 0)
                {
                    result = txtDelimiter.Text[0];
                }
                return result;
            }
        }

        /// <summary>
        /// Saves the upload and fills the mapping rows from the first data record. The path is
        /// stored in session before reading, so the page moves to the mapping step even when
        /// reading the headers fails.
        /// </summary>
        protected void cmdUpload_Click(object sender, EventArgs e)
        {
            string tempFile = Path.GetTempFileName();
            file.SaveAs(tempFile);
            base.Session[ImportFile] = tempFile;
            using (FileStream stream = OpenFileUploaded())
            {
                using (StreamReader streamReader = StreamReaderAutoDetect.GetReader(stream))
                {
                    using (CsvReader csvReader = new CsvReader(streamReader, hasHeaders: true, Delimiter))
                    {
                        // Blank lines are skipped, so the preview shows the first non-empty
                        // record.
                        csvReader.SkipEmptyLines = true;
                        string[] fieldHeaders;
                        try
                        {
                            // The catch treats an ArgumentException from reading the first record
                            // as duplicate header titles and reports it. The controls then stay as
                            // they were.
                            csvReader.ReadNextRecord();
                        }
                        catch (ArgumentException ex)
                        {
                            UserMessage.AddMessage(MsgCategory.Error, $"plusieurs entête de colonne on le même titre. {ex}", "Impossible de lire le fichier");
                            return;
                        }
                        fieldHeaders = csvReader.GetFieldHeaders();
                        // Only columns 0 to 28 have controls; later columns are read but match no
                        // case in the switch. A column whose header and first value are both blank
                        // is skipped, and its controls are not touched.
                        for (int i = 0; i < csvReader.FieldCount; i++)
                        {
                            string value = csvReader[i];
                            // The reader can report more fields than headers, so a column without
                            // a header gets an empty one.
                            string header = ((i < fieldHeaders.Length) ? fieldHeaders[i] : string.Empty);
                            if (string.IsNullOrWhiteSpace(value) && string.IsNullOrWhiteSpace(header))
                            {
                                continue;
                            }
                            switch (i)
                            {
                                case 0:
                                    {
                                        txtField1.Text = value;
                                        txtHeader1.Text = header;
                                        BindPropertyList(lstField1, header);
                                        BindAttributeList(lstAttrib1, header);
                                        break;
                                    }
                                case 1:
                                    {
                                        txtField2.Text = value;
                                        txtHeader2.Text = header;
                                        BindPropertyList(lstField2, header);
                                        BindAttributeList(lstAttrib2, header);
                                        break;
                                    }
                                case 2:
                                    {
                                        txtField3.Text = value;
                                        txtHeader3.Text = header;
                                        BindPropertyList(lstField3, header);
                                        BindAttributeList(lstAttrib3, header);
                                        break;
                                    }
                                case 3:
                                    {
                                        txtField4.Text = value;
                                        txtHeader4.Text = header;
                                        BindPropertyList(lstField4, header);
                                        BindAttributeList(lstAttrib4, header);
                                        break;
                                    }
                                case 4:
                                    {
                                        txtField5.Text = value;
                                        txtHeader5.Text = header;
                                        BindPropertyList(lstField5, header);
                                        BindAttributeList(lstAttrib5, header);
                                        break;
                                    }
                                case 5:
                                    {
                                        txtField6.Text = value;
                                        txtHeader6.Text = header;
                                        BindPropertyList(lstField6, header);
                                        BindAttributeList(lstAttrib6, header);
                                        break;
                                    }
                                case 6:
                                    {
                                        txtField7.Text = value;
                                        txtHeader7.Text = header;
                                        BindPropertyList(lstField7, header);
                                        BindAttributeList(lstAttrib7, header);
                                        break;
                                    }
                                case 7:
                                    {
                                        txtField8.Text = value;
                                        txtHeader8.Text = header;
                                        BindPropertyList(lstField8, header);
                                        BindAttributeList(lstAttrib8, header);
                                        break;
                                    }
                                case 8:
                                    {
                                        txtField9.Text = value;
                                        txtHeader9.Text = header;
                                        BindPropertyList(lstField9, header);
                                        BindAttributeList(lstAttrib9, header);
                                        break;
                                    }
                                case 9:
                                    {
                                        txtField10.Text = value;
                                        txtHeader10.Text = header;
                                        BindPropertyList(lstField10, header);
                                        BindAttributeList(lstAttrib10, header);
                                        break;
                                    }
                                case 10:
                                    {
                                        txtField11.Text = value;
                                        txtHeader11.Text = header;
                                        BindPropertyList(lstField11, header);
                                        BindAttributeList(lstAttrib11, header);
                                        break;
                                    }
                                case 11:
                                    {
                                        txtField12.Text = value;
                                        txtHeader12.Text = header;
                                        BindPropertyList(lstField12, header);
                                        BindAttributeList(lstAttrib12, header);
                                        break;
                                    }
                                case 12:
                                    {
                                        txtField13.Text = value;
                                        txtHeader13.Text = header;
                                        BindPropertyList(lstField13, header);
                                        BindAttributeList(lstAttrib13, header);
                                        break;
                                    }
                                case 13:
                                    {
                                        txtField14.Text = value;
                                        txtHeader14.Text = header;
                                        BindPropertyList(lstField14, header);
                                        BindAttributeList(lstAttrib14, header);
                                        break;
                                    }
                                case 14:
                                    {
                                        txtField15.Text = value;
                                        txtHeader15.Text = header;
                                        BindPropertyList(lstField15, header);
                                        BindAttributeList(lstAttrib15, header);
                                        break;
                                    }
                                case 15:
                                    {
                                        txtField16.Text = value;
                                        txtHeader16.Text = header;
                                        BindPropertyList(lstField16, header);
                                        BindAttributeList(lstAttrib16, header);
                                        break;
                                    }
                                case 16:
                                    {
                                        txtField17.Text = value;
                                        txtHeader17.Text = header;
                                        BindPropertyList(lstField17, header);
                                        BindAttributeList(lstAttrib17, header);
                                        break;
                                    }
                                case 17:
                                    {
                                        txtField18.Text = value;
                                        txtHeader18.Text = header;
                                        BindPropertyList(lstField18, header);
                                        BindAttributeList(lstAttrib18, header);
                                        break;
                                    }
                                case 18:
                                    {
                                        txtField19.Text = value;
                                        txtHeader19.Text = header;
                                        BindPropertyList(lstField19, header);
                                        BindAttributeList(lstAttrib19, header);
                                        break;
                                    }
                                case 19:
                                    {
                                        txtField20.Text = value;
                                        txtHeader20.Text = header;
                                        BindPropertyList(lstField20, header);
                                        BindAttributeList(lstAttrib20, header);
                                        break;
                                    }
                                case 20:
                                    {
                                        txtField21.Text = value;
                                        txtHeader21.Text = header;
                                        BindPropertyList(lstField21, header);
                                        BindAttributeList(lstAttrib21, header);
                                        break;
                                    }
                                case 21:
                                    {
                                        txtField22.Text = value;
                                        txtHeader22.Text = header;
                                        BindPropertyList(lstField22, header);
                                        BindAttributeList(lstAttrib22, header);
                                        break;
                                    }
                                case 22:
                                    {
                                        txtField23.Text = value;
                                        txtHeader23.Text = header;
                                        BindPropertyList(lstField23, header);
                                        BindAttributeList(lstAttrib23, header);
                                        break;
                                    }
                                case 23:
                                    {
                                        txtField24.Text = value;
                                        txtHeader24.Text = header;
                                        BindPropertyList(lstField24, header);
                                        BindAttributeList(lstAttrib24, header);
                                        break;
                                    }
                                case 24:
                                    {
                                        txtField25.Text = value;
                                        txtHeader25.Text = header;
                                        BindPropertyList(lstField25, header);
                                        BindAttributeList(lstAttrib25, header);
                                        break;
                                    }
                                case 25:
                                    {
                                        txtField26.Text = value;
                                        txtHeader26.Text = header;
                                        BindPropertyList(lstField26, header);
                                        BindAttributeList(lstAttrib26, header);
                                        break;
                                    }
                                case 26:
                                    {
                                        txtField27.Text = value;
                                        txtHeader27.Text = header;
                                        BindPropertyList(lstField27, header);
                                        BindAttributeList(lstAttrib27, header);
                                        break;
                                    }
                                case 27:
                                    {
                                        txtField28.Text = value;
                                        txtHeader28.Text = header;
                                        BindPropertyList(lstField28, header);
                                        BindAttributeList(lstAttrib28, header);
                                        break;
                                    }
                                case 28:
                                    {
                                        txtField29.Text = value;
                                        txtHeader29.Text = header;
                                        BindPropertyList(lstField29, header);
                                        BindAttributeList(lstAttrib29, header);
                                        break;
                                    }
                            }
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Fills a property dropdown with an empty entry, then every distinct canonical name in
        /// alphabetical order, and preselects the name mapped from the header. Example: header
        /// "Prix Vente" maps to "Price", so the "Price" item is selected. A header with no alias
        /// leaves the empty entry, and the column is ignored unless the user picks a name.
        /// </summary>
        private void BindPropertyList(ListControl lst, string header)
        {
            lst.Items.Clear();
            lst.Items.Add(string.Empty);
            lst.Items.AddRange((from p in _fieldMapping.Values.Distinct().OrderBy((string a) => a).Select((string p) => new ListItem(p))
                                select p).ToArray());
            // The accent-stripped header is the lookup key; when StripAccent returns null, nothing
            // is preselected.
            string plainHeader = header.StripAccent();
            if (plainHeader == null)
            {
                return;
            }
            _fieldMapping.TryGetValue(plainHeader, out var value);
            foreach (ListItem item in lst.Items)
            {
                // Item values are also accent-stripped before the case-insensitive comparison, so
                // canonical names with accents can still be matched.
                if (value != null && value.Equals(item.Value.StripAccent(), StringComparison.CurrentCultureIgnoreCase))
                {
                    item.Selected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Lists only attributes that have no category restriction and are not hidden for new
        /// products. The header must equal the attribute name exactly, case included, to be
        /// preselected. If several names match, the last one wins because SelectedIndex is set
        /// again for each match.
        /// </summary>
        private void BindAttributeList(ListControl lst, string header)
        {
            lst.Items.Clear();
            lst.Items.Add(string.Empty);
            foreach (Attribut attribut in _db.Attributs.Find().Where((Attribut a) => a.IdCategories == null && !a.NotVisibleToNewProduct))
            {
                ListItem listItem = new ListItem(attribut.Name, attribut.Id.ToString());
                lst.Items.Add(listItem);
                if (header == attribut.Name)
                {
                    lst.SelectedIndex = lst.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Deletes the temp file and clears the session key, which sends the page back to the
        /// upload step at PreRender.
        /// </summary>
        protected void cmdRestart_Click(object sender, EventArgs e)
        {
            if (base.Session[ImportFile] is string path)
            {
                File.Delete(path);
            }
            base.Session[ImportFile] = null;
        }

        /// <summary>
        /// Checks the uploaded file for repeated codes and barcodes using the current column
        /// mapping, without touching any product. Each repeat after the first occurrence is listed,
        /// so a code seen three times appears twice. The results are shown as success messages.
        /// </summary>
        protected void cmdDuplicate_Click(object sender, EventArgs e)
        {
            using (FileStream fs = File.Open(base.Session[ImportFile] as string, FileMode.Open))
            {
                using (StreamReader stream = StreamReaderAutoDetect.GetReader(fs))
                {
                    using (CsvReader csvReader = new CsvReader(stream, hasHeaders: true, Delimiter))
                    {
                        iCode = GetColumnIndexFor("Code");
                        iBarCode = GetColumnIndexFor("BarCode");
                        // The code column is required here; a missing barcode column only turns
                        // the barcode check off.
                        if (iCode == -1)
                        {
                            UserMessage.AddMessage(MsgCategory.Error, "Doit contenir une colonne code");
                            return;
                        }
                        HashSet<string> codesSeen = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                        List<string> duplicateCodes = new List<string>();
                        HashSet<string> barcodesSeen = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                        List<string> duplicateBarcodes = new List<string>();
                        while (csvReader.ReadNextRecord())
                        {
                            // Codes are compared as written, case-insensitively, and blank codes
                            // are ignored.
                            string code = csvReader[iCode];
                            if (!string.IsNullOrWhiteSpace(code))
                            {
                                if (codesSeen.Contains(code))
                                {
                                    duplicateCodes.Add(code);
                                }
                                else
                                {
                                    codesSeen.Add(code);
                                }
                            }
                            if (iBarCode == -1)
                            {
                                continue;
                            }
                            string barcode = csvReader[iBarCode];
                            if (string.IsNullOrWhiteSpace(barcode))
                            {
                                continue;
                            }
                            // Barcodes lose their spaces and an 11-character value gets a leading
                            // zero, so "12345 678901" and "012345678901" count as the same
                            // barcode.
                            barcode = barcode.Replace(" ", "");
                            if (barcode.Length == 11)
                            {
                                barcode = barcode.PadLeft(12, '0');
                            }
                            if (barcodesSeen.Contains(barcode))
                            {
                                duplicateBarcodes.Add(barcode);
                            }
                            else
                            {
                                barcodesSeen.Add(barcode);
                            }
                        }
                        if (duplicateCodes.Count > 0)
                        {
                            UserMessage.AddMessage(MsgCategory.Success, string.Join("<br>", duplicateCodes), "Code dupliquer");
                        }
                        if (duplicateBarcodes.Count > 0)
                        {
                            UserMessage.AddMessage(MsgCategory.Success, string.Join("<br>", duplicateBarcodes), "Barcode dupliquer");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the import in phases: resolve column indexes, build lookup dictionaries from a
        /// fresh product list, optionally pre-scan for parent rows, process each row, then handle
        /// unmatched products, configure bulk groups and report. Any exception is logged and shown
        /// as a single error message.
        /// </summary>
        protected void cmdImport_Click(object sender, EventArgs e)
        {
            try
            {
                Product.AllWebSiteDictionary(reload: true);
                // With chkDeleteTransactions, every OrderLine and Order row is deleted and both
                // identity seeds are reset to 0 before any row is read.
                if (chkDeleteTransactions.Checked)
                {
                    Sql.ExectSql("delete from OrderLine; delete from[Order]; DBCC CHECKIDENT ('OrderLine', RESEED, 0); DBCC CHECKIDENT ('Order', RESEED, 0);", null, 30);
                }
                // New products go into category 1 by default; a name in txtIfNotFoundImportIn is
                // resolved to a category id through ImportCategoryHelper instead.
                _idCategoryImportByDefault = 1;
                if (!string.IsNullOrWhiteSpace(txtIfNotFoundImportIn.Text))
                {
                    _idCategoryImportByDefault = ImportCategoryHelper.GetCategory(txtIfNotFoundImportIn.Text, CategoryType.Normal);
                }
                HashSet<string> codesNotFound = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                // Each lookup returns the position of the first dropdown whose selected canonical
                // name matches, or -1; for example, choosing "Price" in lstField3 gives iPrice =
                // 2.
                iCode = GetColumnIndexFor("Code");
                iBarCode = GetColumnIndexFor("BarCode");
                iRef = GetColumnIndexFor("IdReference");
                iDateCreated = GetColumnIndexFor("DateCreated");
                iTitle = GetColumnIndexFor("TitleFr");
                iTitle2 = GetColumnIndexFor("Title2");
                iTitle3 = GetColumnIndexFor("Title3");
                iTitleEn = GetColumnIndexFor("TitleEn");
                iBrand = GetColumnIndexFor("IdCategoryBrand");
                iSupplier = GetColumnIndexFor("Fournisseur");
                iPrice = GetColumnIndexFor("Price");
                iPriceLiquidation = GetColumnIndexFor("PriceLiquidation");
                iCost = GetColumnIndexFor("CostMaterial");
                iPercentageProfit = GetColumnIndexFor("ProfitPercentage");
                iPerItemShippingCost = GetColumnIndexFor("PerItemShippingCost");
                iNoteInternal = GetColumnIndexFor("NoteInternal");
                iTaxCode = GetColumnIndexFor("TaxCode");
                iIdReference = GetColumnIndexFor("IdReference");
                iCategory = GetColumnIndexFor("CategoryStr");
                iCategoryEn = GetColumnIndexFor("CategoryEn");
                iCat2 = GetColumnIndexFor("Cat2");
                iCat3 = GetColumnIndexFor("Cat3");
                iCategories = GetColumnIndexFor("Categories");
                iDescription = GetColumnIndexFor("Description");
                iDescriptionEn = GetColumnIndexFor("DescriptionEn");
                iDescription2 = GetColumnIndexFor("Description2");
                iInventory = GetColumnIndexFor("InStock");
                iQtyMin = GetColumnIndexFor("QtyMin");
                iQtyMax = GetColumnIndexFor("QtyMax");
                iSubItem = GetColumnIndexFor("Produit à ajouter à la facture / consigne");
                iCodeSupplier = GetColumnIndexFor("CodeSupplier");
                iStatus = GetColumnIndexFor("Status");
                iImage = GetColumnIndexFor("Image");
                iImage2 = GetColumnIndexFor("Image2");
                iImage3 = GetColumnIndexFor("Image3");
                iGeneric1Fr = GetColumnIndexFor(ColGeneric1Fr);
                iGeneric2Fr = GetColumnIndexFor(ColGeneric2Fr);
                iGeneric3Fr = GetColumnIndexFor(ColGeneric3Fr);
                iGeneric1En = GetColumnIndexFor(ColGeneric1En);
                iGeneric2En = GetColumnIndexFor(ColGeneric2En);
                iGeneric3En = GetColumnIndexFor(ColGeneric3En);
                // Title matching needs a title column; every other mode needs at least one of the
                // code, barcode, reference or supplier code columns. In mode 1 without a reference
                // column, each row is handled as unmatched.
                if (lstMatchBy.SelectedIndex == 4)
                {
                    if (iTitle == -1)
                    {
                        UserMessage.AddMessage(MsgCategory.Error, "Doit contenir une colonne titre");
                        return;
                    }
                }
                else if (iCode == -1 && iBarCode == -1 && iRef == -1 && iCodeSupplier == -1)
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Doit contenir une colonne code ou barcode ou id");
                    return;
                }
                // These indexes are resolved after validation because nothing above depends on
                // them.
                iVolume = GetColumnIndexFor("Volume");
                iUnit = GetColumnIndexFor("Unit");
                iPriceUnit = GetColumnIndexFor("Prix unitaire");
                iVolumeAndUnit = GetColumnIndexFor("Volume + Unit");
                iBulkPercentage = GetColumnIndexFor("% Profit Bulk");
                iBulk = GetColumnIndexFor("Vrac");
                iMatrixId = GetColumnIndexFor("MatrixId");
                iMatrixDimension1 = GetColumnIndexFor("MatrixDimension1");
                iMatrixDimension2 = GetColumnIndexFor("MatrixDimension2");
                iMatrixDimension3 = GetColumnIndexFor("MatrixDimension3");
                iType = GetColumnIndexFor("Type");
                // A fresh list loaded with loadFromCache false; the dictionaries below and the
                // post-pass both work from it.
                List<Product> products = Product.FindAll(loadFromCache: false);
                // By code: the first product with a given code wins, and later products with the
                // same code are ignored.
                Dictionary<string, Product> productsByCode = new Dictionary<string, Product>(StringComparer.CurrentCultureIgnoreCase);
                foreach (Product product in products.Where((Product p) => !string.IsNullOrWhiteSpace(p.Code)))
                {
                    if (!productsByCode.Keys.Contains(product.Code))
                    {
                        productsByCode.Add(product.Code, product);
                    }
                }
                // By barcode: each value in BarcodesParsed becomes a key, and a later product with
                // the same barcode replaces the earlier one through the indexer.
                Dictionary<string, Product> productsByBarcode = new Dictionary<string, Product>(StringComparer.CurrentCultureIgnoreCase);
                foreach (Product product in products.Where((Product p) => !string.IsNullOrWhiteSpace(p.BarCode)))
                {
                    string[] barcodesParsed = product.BarcodesParsed;
                    foreach (string key in barcodesParsed)
                    {
                        productsByBarcode[key] = product;
                    }
                }
                // By reference id, skipping 0; the first product with a given id wins.
                Dictionary<int, Product> productsByReference = new Dictionary<int, Product>();
                foreach (Product product in products.Where((Product p) => p.IdReference != 0))
                {
                    if (!productsByReference.Keys.Contains(product.IdReference))
                    {
                        productsByReference.Add(product.IdReference, product);
                    }
                }
                // By supplier code, keeping every product that shares a code, because mode 2
                // updates all of them.
                Dictionary<string, List<Product>> productsBySupplierCode = new Dictionary<string, List<Product>>(StringComparer.CurrentCultureIgnoreCase);
                foreach (Product product in products.Where((Product p) => !string.IsNullOrWhiteSpace(p.CodeSupplier)))
                {
                    if (!productsBySupplierCode.TryGetValue(product.CodeSupplier, out var value))
                    {
                        productsBySupplierCode[product.CodeSupplier] = value = new List<Product>();
                    }
                    value.Add(product);
                }
                // By French title and also by brand name plus title, e.g. "BrandA Soap" for the
                // title Soap of brand BrandA. A product replaces an existing entry for its title
                // unless Is1Kg is true, so an Is1Kg product is indexed only when it comes first
                // with that title.
                Dictionary<string, Product> productsByTitle = new Dictionary<string, Product>(StringComparer.CurrentCultureIgnoreCase);
                foreach (Product product in products.Where((Product p) => !string.IsNullOrWhiteSpace(p.TitleFr)))
                {
                    if (!productsByTitle.ContainsKey(product.TitleFr) || !product.Is1Kg)
                    {
                        productsByTitle[product.TitleFr] = product;
                        string categoryBrandStr = product.CategoryBrandStr;
                        if (!string.IsNullOrWhiteSpace(categoryBrandStr))
                        {
                            productsByTitle[categoryBrandStr + " " + product.TitleFr] = product;
                        }
                    }
                }
                // ImportCategoryHelper is reset at the start of each import, with a flag telling
                // whether a reference column is mapped.
                ImportCategoryHelper.Reset(iRef != -1);
                // Keeps the attributes that have a French name under that name, tracks the highest
                // display order among them, then adds one.
                foreach (Attribut attribut in _db.Attributs.Find())
                {
                    if (attribut.NameFr != null)
                    {
                        _attribDisplayOrder = Math.Max(_attribDisplayOrder, attribut.DisplayOrder);
                        _attributesCache[attribut.NameFr] = attribut;
                    }
                }
                _attribDisplayOrder++;
                // With chkMatrixAcomba, the whole file is scanned once before the main pass to
                // seed the parent code; see PreImportAcombaMatrix.
                if (chkMatrixAcomba.Checked)
                {
                    PreImportAcombaMatrix();
                }
                string fileName = base.Session[ImportFile] as string;
                // Stops with a message when the session path is missing or the file no longer
                // exists; File.Exists returns false for null.
                if (!File.Exists(fileName))
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Le fichier n'est plus disponible, recommencer");
                    return;
                }
                // Nonzero bulk profit percentage per product group key, collected while rows are
                // imported and applied in the grouping pass.
                Dictionary<string, decimal> bulkPercentages = new Dictionary<string, decimal>();
                using (FileStream fileStream = OpenFileUploaded())
                {
                    using (StreamReader stream = StreamReaderAutoDetect.GetReader(fileStream))
                    {
                        using (CsvReader csvReader = new CsvReader(stream, hasHeaders: true, Delimiter))
                        {
                            while (csvReader.ReadNextRecord())
                            {
                                // Raw code and barcode cells, or null when the column is not
                                // mapped.
                                string code = ((iCode == -1) ? null : csvReader[iCode]);
                                string barcode = ((iBarCode == -1) ? null : csvReader[iBarCode]);
                                // In chkMatrixAcomba mode, a row with a code and no barcode is a
                                // parent. Its identifying fields go into _templateValues, a blank
                                // parent title takes the parent code, and the row produces no
                                // product. Other rows are variants: they take their code from the
                                // cell, or from the stored parent code when the cell is blank.
                                if (chkMatrixAcomba.Checked)
                                {
                                    if (!string.IsNullOrWhiteSpace(barcode) || string.IsNullOrWhiteSpace(code))
                                    {
                                        code = ReaderValueFromReaderOrTemplate(iCode, csvReader);
                                    }
                                    else
                                    {
                                        ReadValueToTemplate(iCode, csvReader);
                                        ReadValueToTemplate(iTitle, csvReader);
                                        if (iTitle != -1 && string.IsNullOrWhiteSpace(_templateValues[iTitle]))
                                        {
                                            _templateValues[iTitle] = _templateValues[iCode];
                                        }
                                        ReadValueToTemplate(iBrand, csvReader);
                                        ReadValueToTemplate(iCodeSupplier, csvReader);
                                        ReadValueToTemplate(iSupplier, csvReader);
                                        ReadValueToTemplate(iCategory, csvReader);
                                        ReadValueToTemplate(iCategoryEn, csvReader);
                                        continue;
                                    }
                                }
                                else if (chkMatrixWooCommerce.Checked && iType != -1 && csvReader[iType] == "variable")
                                {
                                    ReadValueToTemplate(iTitle, csvReader);
                                    ReadValueToTemplate(iDescription, csvReader);
                                    ReadValueToTemplate(iCategories, csvReader);
                                    continue;
                                }
                                Product product = null;
                                // Mode 0: after optional code/barcode untangling, the barcode is
                                // tried against barcodes and then against codes. If that finds
                                // nothing, the code is tried against codes and then against
                                // barcodes. Example: a file barcode equal to some product's Code
                                // matches that product through the second lookup.
                                if (lstMatchBy.SelectedIndex == 0)
                                {
                                    CodeAndBarcodeMixedup(ref code, ref barcode);
                                    if (!string.IsNullOrWhiteSpace(barcode))
                                    {
                                        productsByBarcode.TryGetValue(barcode, out product);
                                        if (product == null)
                                        {
                                            productsByCode.TryGetValue(barcode, out product);
                                        }
                                    }
                                    if (product == null && !string.IsNullOrWhiteSpace(code))
                                    {
                                        productsByCode.TryGetValue(code, out product);
                                        if (product == null)
                                        {
                                            productsByBarcode.TryGetValue(code, out product);
                                        }
                                    }
                                }
                                else if (lstMatchBy.SelectedIndex == 1)
                                {
                                    // Mode 1: the reference cell parsed as an integer selects the
                                    // product.
                                    if (iRef != -1)
                                    {
                                        int idReference = Util.StrToInt(csvReader[iRef]);
                                        if (product == null && iRef != -1)
                                        {
                                            productsByReference.TryGetValue(idReference, out product);
                                        }
                                    }
                                }
                                else
                                {
                                    // Mode 2: every product sharing the row's supplier code is
                                    // updated, then its list is emptied. A later row with the same
                                    // code therefore finds an empty list and does nothing. An
                                    // unknown code is reported, may create a product, and
                                    // registers that product under its own supplier code for later
                                    // rows. These rows bypass the inventory-only path, bulk
                                    // percentages and _productCreatedOrUpdated.
                                    if (lstMatchBy.SelectedIndex == 2)
                                    {
                                        if (iCodeSupplier == -1)
                                        {
                                            continue;
                                        }
                                        string codeSupplier = csvReader[iCodeSupplier];
                                        if (productsBySupplierCode.TryGetValue(codeSupplier, out var matches))
                                        {
                                            foreach (Product match in matches)
                                            {
                                                CreateOrUpdateProduct(match, csvReader);
                                                ProductProcessed.Add(match.Id);
                                            }
                                            matches.Clear();
                                            continue;
                                        }
                                        codesNotFound.Add(codeSupplier);
                                        product = CreateOrUpdateProduct(product, csvReader);
                                        if (product != null)
                                        {
                                            productsBySupplierCode[product.CodeSupplier] = matches = new List<Product>();
                                            matches.Add(product);
                                        }
                                        continue;
                                    }
                                    // Mode 3 uses the raw barcode cell without untangling; mode 4
                                    // uses the raw title cell.
                                    if (lstMatchBy.SelectedIndex == 3)
                                    {
                                        if (barcode != null)
                                        {
                                            productsByBarcode.TryGetValue(barcode, out product);
                                        }
                                    }
                                    else if (lstMatchBy.SelectedIndex == 4)
                                    {
                                        productsByTitle.TryGetValue(csvReader[iTitle], out product);
                                    }
                                }
                                // Inventory-only import records reception lines for matched rows
                                // and ignores unmatched ones. Otherwise the row creates or updates
                                // a product, and a nonzero bulk percentage is kept under the
                                // product's GroupByKeyOrId.
                                if (chkImportInventory.Checked)
                                {
                                    AddInventoryOnly(product, csvReader);
                                }
                                else
                                {
                                    Product imported = CreateOrUpdateProduct(product, csvReader);
                                    if (imported != null)
                                    {
                                        _productCreatedOrUpdated.Add(imported);
                                        if (iBulkPercentage != -1)
                                        {
                                            decimal bulkPercentage = Util.StrToDecimal(ReaderValueFromReaderOrTemplate(iBulkPercentage, csvReader));
                                            if (bulkPercentage != 0m)
                                            {
                                                bulkPercentages[imported.GroupByKeyOrId] = bulkPercentage;
                                            }
                                        }
                                    }
                                }
                                // Only products matched from the existing list are marked
                                // processed; products created by this import are not in that list
                                // anyway.
                                if (product != null)
                                {
                                    ProductProcessed.Add(product.Id);
                                }
                            }
                            // Post-pass over existing products that no row matched. Deletion takes
                            // precedence over inventory reset, and a product is saved only when
                            // its store quantity actually changes.
                            foreach (Product product in products)
                            {
                                if (ProductProcessed.Contains(product.Id))
                                {
                                    continue;
                                }
                                if (chkDeleteProductNotImported.Checked)
                                {
                                    product.Delete();
                                    continue;
                                }
                                if (!chkInventoryReset.Checked)
                                {
                                    continue;
                                }
                                ProductInventory inventoryForStore = product.GetInventoryForStore(IdStore);
                                if (inventoryForStore.Qty != 0m)
                                {
                                    inventoryForStore.Qty = 0m;
                                    product.Save();
                                }
                            }
                            // Products with a positive volume are grouped by title, so the sizes
                            // of one item form one group. BulkMatrixConfigure returns the group's
                            // reference product, which the steps below check for null.
                            IEnumerable<IGrouping<string, Product>> titleGroups = from p in _productCreatedOrUpdated
                                                                                 where p.Volume > 0m
                                                                                 group p by p.Title;
                            foreach (IGrouping<string, Product> titleGroup in titleGroups)
                            {
                                List<Product> members = titleGroup.ToList();
                                Product reference = Product.BulkMatrixConfigure(members, remove: true);
                                // With a bulk-percentage column, the percentage stored under the
                                // first member's GroupByKeyOrTitle sets and locks the reference's
                                // profit percentage. Without one, the nonzero unit price recorded
                                // for the first non-reference member becomes the reference's
                                // price.
                                if (iBulkPercentage != -1)
                                {
                                    if (bulkPercentages.TryGetValue(titleGroup.FirstOrDefault().GroupByKeyOrTitle, out var bulkPercentage) && reference != null)
                                    {
                                        reference.ProfitPercentageIsLock = true;
                                        reference.ProfitPercentage = bulkPercentage;
                                    }
                                }
                                else if (iPriceUnit != -1 && reference != null)
                                {
                                    Product variant = titleGroup.FirstOrDefault((Product p) => !p.IsBulkReference);
                                    if (variant != null)
                                    {
                                        _priceUnitLookup.TryGetValue(variant.Id, out var priceUnit);
                                        if (priceUnit != 0m)
                                        {
                                            reference.Price = priceUnit;
                                        }
                                    }
                                }
                                // Moves inventory held back for the largest member by
                                // VolumeNormalized onto the reference product, only when neither
                                // has stock yet and they are different products. Example: members
                                // of 500 g and 1 kg with 12 held for the 1 kg item give the
                                // reference a quantity of 12.
                                if (chkBulkAssignInventoryToReferenceUnit.Checked && members.Count > 1 && reference != null)
                                {
                                    Product largest = titleGroup.OrderByDescending((Product g) => g.VolumeNormalized).First();
                                    if (_inventoryPerTitleBulk.TryGetValue(largest, out var inventory))
                                    {
                                        ProductInventory referenceInventory = reference.GetInventoryForStore(IdStore);
                                        ProductInventory largestInventory = largest.GetInventoryForStore(IdStore);
                                        if (referenceInventory.Qty == 0m && reference != largest && largestInventory.Qty == 0m)
                                        {
                                            referenceInventory.Qty = inventory;
                                        }
                                    }
                                }
                                // Each member is saved after the group steps above, so the changes
                                // made in this loop are stored.
                                foreach (Product member in members)
                                {
                                    member.Save();
                                }
                            }
                            // Reception transactions are saved only here, after every row has been
                            // read.
                            if (chkImportInventory.Checked)
                            {
                                foreach (Transaction transaction in _lstTrans)
                                {
                                    transaction.Save();
                                }
                                UserMessage.AddMessage(MsgCategory.Success, "Importer réception de marchandise pour<br>" + string.Join("<br>", _productsAdded));
                            }
                            else
                            {
                                if (_productsAdded.Count > 0)
                                {
                                    UserMessage.AddMessage(MsgCategory.Success, string.Join("<br>", _productsAdded), $"{_productsAdded.Count} nouveaux produits");
                                }
                                if (_productsUpdated.Count > 0)
                                {
                                    UserMessage.AddMessage(MsgCategory.Success, string.Join("<br>", _productsUpdated), $"{_productsUpdated.Count} produits mis à jour");
                                }
                                if (_productsSkipped.Count > 0)
                                {
                                    UserMessage.AddMessage(MsgCategory.Success, string.Join("<br>", _productsSkipped), $"{_productsSkipped.Count} information non-importé / ignoré");
                                }
                            }
                            // Only mode 2 fills codesNotFound.
                            if (codesNotFound.Count > 0)
                            {
                                UserMessage.AddMessage(MsgCategory.Success, string.Join("<br>", codesNotFound), "Produit non trouvé");
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                global::ExceptionLog.Log("Error in import", exception);
                UserMessage.AddMessage(MsgCategory.Error, exception.Message, "Erreur d'importation");
            }
        }

        /// <summary>
        /// Opens the session file with FileMode.Open, so a missing file raises an exception;
        /// callers dispose the stream through using blocks.
        /// </summary>
        private FileStream OpenFileUploaded()
        {
            return File.Open(base.Session[ImportFile] as string, FileMode.Open);
        }

        /// <summary>
        /// Scans every row before the main pass and stores the code of each row that has a code but
        /// no barcode. Each store overwrites the last, so the template ends up holding the code of
        /// the last such row. Variant rows that come before the first parent in the main pass fall
        /// back to that code.
        /// </summary>
        private void PreImportAcombaMatrix()
        {
            using (FileStream stream = OpenFileUploaded())
            {
                using (StreamReader streamReader = StreamReaderAutoDetect.GetReader(stream))
                {
                    using (CsvReader csvReader = new CsvReader(streamReader, hasHeaders: true, Delimiter))
                    {
                        while (csvReader.ReadNextRecord())
                        {
                            string code = ((iCode == -1) ? null : csvReader[iCode]);
                            string barcode = ((iBarCode == -1) ? null : csvReader[iBarCode]);
                            if (string.IsNullOrWhiteSpace(barcode) && !string.IsNullOrWhiteSpace(code))
                            {
                                ReadValueToTemplate(iCode, csvReader);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current row's cell for a column into _templateValues; an unmapped column (-1)
        /// is ignored.
        /// </summary>
        private void ReadValueToTemplate(int columnIndex, CsvReader reader)
        {
            if (columnIndex != -1)
            {
                _templateValues[columnIndex] = reader[columnIndex];
            }
        }

        /// <summary>
        /// Returns the cell, or the stored template value when a matrix option is checked and the
        /// cell is blank. Returns null for an unmapped column, for a row too short to hold that
        /// column (MissingFieldCsvException), or when no template value exists, since TryGetValue
        /// then yields null.
        /// </summary>
        private string ReaderValueFromReaderOrTemplate(int columnIndex, CsvReader reader)
        {
            if (columnIndex == -1)
            {
                return null;
            }
            try
            {
                string value = reader[columnIndex];
                if (chkMatrixAcomba.Checked || chkMatrixWooCommerce.Checked)
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        _templateValues.TryGetValue(columnIndex, out value);
                    }
                }
                return value;
            }
            catch (MissingFieldCsvException)
            {
                return null;
            }
        }

        /// <summary>
        /// With chkCodeBarCodeMixed checked, ImportProductHelper.UnmixedCodeBarcode decides which
        /// of the two values is the code and which is the barcode; otherwise both pass through
        /// unchanged.
        /// </summary>
        private void CodeAndBarcodeMixedup(ref string code, ref string barcode)
        {
            if (chkCodeBarCodeMixed.Checked)
            {
                ImportProductHelper.CodeBarcode codeBarcode = ImportProductHelper.UnmixedCodeBarcode(code, barcode);
                code = codeBarcode.Code;
                barcode = codeBarcode.Barcode;
            }
        }

        /// <summary>
        /// Adds one received unit of a matched product to a reception transaction for the row's
        /// date; unmatched rows (null) are ignored.
        /// </summary>
        private void AddInventoryOnly(Product pro, CsvReader reader)
        {
            if (pro == null)
            {
                return;
            }
            string s = reader[iDateCreated];
            // Accepts day-first and then month-first formats with a four-digit year. A failed
            // parse leaves DateTime.MinValue, and both that and a future date fall back to the
            // current time.
            DateTime.TryParseExact(
    s,
    new[] { "d/M/yyyy", "M/d/yyyy" },
    CultureInfo.InvariantCulture,
    DateTimeStyles.None,
    out var result);
            if (result == DateTime.MinValue || result > DateTime.Today)
            {
                result = DateTime.Now;
            }
            Transaction transaction;
            // A new transaction starts whenever the date differs from the last transaction's date,
            // so rows are grouped by runs of equal dates. Rows with the same date that are
            // separated by another date land in separate transactions.
            if (_lstTrans.Count == 0 || _lstTrans.Last().DateCreated != result)
            {
                transaction = new Transaction();
                transaction.Type = TransactionType.ReceptionMdse;
                transaction.DateCreated = result;
                transaction.IdStore = IdStore;
                // The point of sale is the highest-id one belonging to the transaction's store. It
                // is looked up on first use and reused for later transactions in the request.
                if (_idPos == 0)
                {
                    _idPos = PointOfSale.Find().Where((PointOfSale p) => p.IdStore == transaction.IdStore).OrderByDescending((PointOfSale p) => p.Id)
                        .First()
                        .Id;
                }
                transaction.IdPOS = _idPos;
                _lstTrans.Add(transaction);
            }
            else
            {
                transaction = _lstTrans.Last();
            }
            // Repeated rows for the same product in one transaction reuse one line, so its
            // quantity drops by 1 per row; three rows give -3.
            TransactionLine transactionLine = transaction.Lines.FirstOrDefault((TransactionLine l) => l.IdProduct == pro.Id);
            if (transactionLine == null)
            {
                transactionLine = new TransactionLine();
                transactionLine.IdProduct = pro.Id;
                transactionLine.ProductCode = pro.Code;
                transactionLine.TaxCode = pro.TaxCode;
                transactionLine.Desc = pro.TitleFull;
                transaction.Lines.Add(transactionLine);
            }
            transactionLine.Qty -= 1m;
        }

        /// <summary>
        /// Applies one row to an existing product or a new one and decides whether to save, delete
        /// or skip it. Returns the product, or null when updates or creation are switched off, when
        /// the row has no identifier, or when the stock or title check rejects it. In many columns
        /// a zero or blank cell leaves the existing value untouched.
        /// </summary>
        private Product CreateOrUpdateProduct(Product pro, CsvReader reader)
        {
            _dirty = false;
            Product original = null;
            bool inventoryChanged = false;
            if (pro != null)
            {
                // A clone taken before any change. Comparing its JSON with the product's JSON at
                // the end catches changes that raised no PropertyChanged.
                original = Util.Clone(pro);
                if (!chkUpdateExisting.Checked)
                {
                    return null;
                }
                // Any property change on the existing product sets _dirty through
                // Pro_PropertyChanged.
                pro.PropertyChanged += Pro_PropertyChanged;
            }
            else
            {
                if (!chkIfNotFoundImport.Checked)
                {
                    return null;
                }
                // A new product starts in the default import category when that id is nonzero.
                pro = new Product();
                if (_idCategoryImportByDefault != 0)
                {
                    pro.IdCategories.Add(_idCategoryImportByDefault);
                }
            }
            string code = null;
            if (iCode != -1)
            {
                code = ReaderValueFromReaderOrTemplate(iCode, reader);
            }
            string barcode = null;
            if (iBarCode != -1)
            {
                // The barcode cell is read directly, without template fallback, and passed to
                // BarcodeAdd even when it is null or blank.
                barcode = reader[iBarCode];
            }
            CodeAndBarcodeMixedup(ref code, ref barcode);
            pro.BarcodeAdd(barcode);
            // A null code, which comes from an unmapped column, keeps the existing code.
            if (code != null)
            {
                pro.Code = code;
            }
            if (iDateCreated != -1)
            {
                pro.DateCreated = Util.StrToDate(reader[iDateCreated]);
            }
            // When the column is mapped, the brand is always replaced by the category helper's
            // result for the cell or its template value.
            if (iBrand != -1)
            {
                pro.IdCategoryBrand = ImportCategoryHelper.GetCategory(ReaderValueFromReaderOrTemplate(iBrand, reader), CategoryType.Brand);
            }
            if (iSupplier != -1)
            {
                string supplier = ReaderValueFromReaderOrTemplate(iSupplier, reader);
                if (!string.IsNullOrWhiteSpace(supplier))
                {
                    // A supplier equal to the brand's name clears the product's suppliers.
                    // Otherwise the supplier category is resolved. A brand with no distributors
                    // gets this supplier added and is saved. A brand whose distributors already
                    // list it changes nothing, and any other supplier is added to the product.
                    // Without a brand, the product's suppliers become just this one.
                    if (string.Equals(pro.CategoryBrandStr, supplier, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pro.IdCategorySuppliers = null;
                    }
                    else
                    {
                        int category = ImportCategoryHelper.GetCategory(supplier, CategoryType.Supplier);
                        Category categoryBrand = pro.CategoryBrand;
                        if (categoryBrand != null)
                        {
                            if (categoryBrand.IdDistributors.IsNullOrEmpty())
                            {
                                (categoryBrand.IdDistributors ?? (categoryBrand.IdDistributors = new List<int>())).Add(category);
                                categoryBrand.Save();
                            }
                            else if (!categoryBrand.IdDistributors.Contains(category))
                            {
                                (pro.IdCategorySuppliers ?? (pro.IdCategorySuppliers = new HashSet<int>())).Add(category);
                            }
                        }
                        else
                        {
                            pro.IdCategorySuppliers = new HashSet<int> { category };
                        }
                    }
                }
            }
            // Price, sale price, cost, profit percentage and per-item shipping overwrite the
            // product only when the parsed value is nonzero, so a 0 or blank cell keeps the
            // current value. A nonzero profit percentage is also locked.
            if (iPrice != -1)
            {
                decimal price = Util.StrToDecimal(ReaderValueFromReaderOrTemplate(iPrice, reader), obeyZero: true);
                if (price != 0m)
                {
                    pro.Price = price;
                }
            }
            if (iPriceLiquidation != -1)
            {
                decimal priceLiquidation = Util.StrToDecimal(ReaderValueFromReaderOrTemplate(iPriceLiquidation, reader), obeyZero: true);
                if (priceLiquidation != 0m)
                {
                    pro.PriceLiquidation = priceLiquidation;
                }
            }
            if (iCost != -1)
            {
                decimal cost = Util.StrToDecimal(ReaderValueFromReaderOrTemplate(iCost, reader), obeyZero: true);
                if (cost != 0m)
                {
                    pro.CostMaterial = cost;
                }
            }
            if (iPercentageProfit != -1)
            {
                decimal profitPercentage = Util.StrToDecimal(ReaderValueFromReaderOrTemplate(iPercentageProfit, reader), obeyZero: true);
                if (profitPercentage != 0m)
                {
                    pro.ProfitPercentage = profitPercentage;
                    pro.ProfitPercentageIsLock = true;
                }
            }
            if (iPerItemShippingCost != -1)
            {
                decimal perItemShippingCost = Util.StrToDecimal(ReaderValueFromReaderOrTemplate(iPerItemShippingCost, reader), obeyZero: true);
                if (perItemShippingCost != 0m)
                {
                    pro.PerItemShippingCost = perItemShippingCost;
                }
            }
            if (iNoteInternal != -1)
            {
                // The internal note is copied as is, so a blank cell clears an existing note.
                pro.NoteInternal = reader[iNoteInternal];
            }
            if (iTaxCode != -1)
            {
                // "1" leaves the tax code unchanged, "0" sets 'Z', and any other non-blank value
                // keeps only its first character, so "GST" gives 'G'.
                switch (reader[iTaxCode])
                {
                    case "1":
                        break;
                    case "0":
                        pro.TaxCode = 'Z';
                        break;
                    default:
                        if (!string.IsNullOrWhiteSpace(reader[iTaxCode]))
                        {
                            pro.TaxCode = reader[iTaxCode][0];
                        }
                        break;
                }
            }
            // A reference column also supplies the code when no code column is mapped and the
            // product has none; e.g. reference 1045 gives code "1045".
            if (iIdReference != -1)
            {
                pro.IdReference = Util.StrToInt(reader[iIdReference]);
                if (iCode == -1 && string.IsNullOrWhiteSpace(pro.Code))
                {
                    pro.Code = pro.IdReference.ToString();
                }
            }
            if (iCodeSupplier != -1)
            {
                pro.CodeSupplier = ReaderValueFromReaderOrTemplate(iCodeSupplier, reader);
            }
            bool isVariation = false;
            // Type "variation" marks a variant row under the chkMatrixWooCommerce scheme; it
            // changes the description and title handling below.
            if (iType != -1 && reader[iType] == "variation")
            {
                isVariation = true;
            }
            if (iDescription != -1)
            {
                pro.DescriptionFr = ReaderValueFromReaderOrTemplate(iDescription, reader);
                // Variant rows append the Description2 cell, or its template value, after a space.
                if (isVariation)
                {
                    pro.DescriptionFr = pro.DescriptionFr + " " + ReaderValueFromReaderOrTemplate(iDescription2, reader);
                }
            }
            if (iDescriptionEn != -1)
            {
                pro.DescriptionEn = reader[iDescriptionEn];
            }
            // A Categories column takes precedence over the single-category columns. Each path
            // adds one category to the product's set without removing the ones it already has.
            if (iCategories != -1)
            {
                string categories = ReaderValueFromReaderOrTemplate(iCategories, reader);
                if (!string.IsNullOrWhiteSpace(categories))
                {
                    int defaultValue;
                    // Comma-separated paths with levels split on '>'; each level is trimmed of
                    // backslashes and spaces and HTML-decoded, and "Tous les produits" paths are
                    // skipped. Each level is resolved under the previous one, starting from the
                    // default category, so "A > B" yields the id for B under A.
                    if (chkMatrixWooCommerce.Checked)
                    {
                        string[] paths = categories.Split(",".ToCharArray());
                        foreach (string path in paths)
                        {
                            if (path.Equals("Tous les produits", StringComparison.CurrentCultureIgnoreCase))
                            {
                                continue;
                            }
                            string[] levels = path.Split(">".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                            defaultValue = _idCategoryImportByDefault;
                            foreach (string level in levels)
                            {
                                string name = level.Trim("\\ ".ToArray());
                                name = HttpUtility.HtmlDecode(name);
                                defaultValue = ImportCategoryHelper.GetCategory(name, CategoryType.Normal, null, defaultValue);
                            }
                            // A path counts only if it resolved to something other than the
                            // default category and 1, and the id was not already on the product.
                            // The first such id becomes the default category when none is set.
                            if (defaultValue != _idCategoryImportByDefault && defaultValue != 1 && pro.IdCategories.Add(defaultValue))
                            {
                                _dirty = true;
                                if (pro.IdCategoryDefault == 0)
                                {
                                    pro.IdCategoryDefault = defaultValue;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Paths are separated by '/' and levels by parentheses, so "A(B)/C" gives
                        // the paths A then B, and C.
                        string[] paths = categories.Split("/".ToCharArray());
                        foreach (string path in paths)
                        {
                            string[] levels = path.Split("()".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                            defaultValue = _idCategoryImportByDefault;
                            foreach (string level in levels)
                            {
                                defaultValue = ImportCategoryHelper.GetCategory(level.Trim(), CategoryType.Normal, null, defaultValue);
                            }
                            if (defaultValue != _idCategoryImportByDefault && defaultValue != 1 && pro.IdCategories.Add(defaultValue))
                            {
                                _dirty = true;
                                if (pro.IdCategoryDefault == 0)
                                {
                                    pro.IdCategoryDefault = defaultValue;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Single-category mode: the main category is resolved with its English name,
                // falling back to the default import category. Cat2 and Cat3 are then each
                // resolved under the result so far.
                if (iCategory != -1)
                {
                    int category = ImportCategoryHelper.GetCategory(ReaderValueFromReaderOrTemplate(iCategory, reader), CategoryType.Normal, ReaderValueFromReaderOrTemplate(iCategoryEn, reader), _idCategoryImportByDefault);
                    if (category != pro.IdCategoryDefault)
                    {
                        pro.IdCategoryDefault = category;
                        _dirty = true;
                    }
                }
                if (iCat2 != -1)
                {
                    string cat2 = reader[iCat2];
                    if (!string.IsNullOrWhiteSpace(cat2))
                    {
                        pro.IdCategoryDefault = ImportCategoryHelper.GetCategory(cat2, CategoryType.Normal, null, pro.IdCategoryDefault);
                    }
                }
                if (iCat3 != -1)
                {
                    string cat3 = reader[iCat3];
                    if (!string.IsNullOrWhiteSpace(cat3))
                    {
                        pro.IdCategoryDefault = ImportCategoryHelper.GetCategory(cat3, CategoryType.Normal, null, pro.IdCategoryDefault);
                    }
                }
                // Replaces the whole category set with the default category, dropping any others
                // the product had.
                if (pro.IdCategoryDefault != 0)
                {
                    pro.IdCategories.Clear();
                    pro.IdCategories.Add(pro.IdCategoryDefault);
                }
            }
            // The first image column is used only for products without a picture; the second and
            // third columns always add their images.
            if (iImage != -1 && pro.PictureId == 0)
            {
                ImportImageField(pro, reader[iImage]);
            }
            if (iImage2 != -1)
            {
                ImportImageField(pro, reader[iImage2]);
            }
            if (iImage3 != -1)
            {
                ImportImageField(pro, reader[iImage3]);
            }
            if (iStatus != -1)
            {
                // "F" features the product, "C" sets Cache, and "D" disables it unless it is in
                // stock, in which case it is featured. Any other value leaves the status
                // unchanged.
                switch (reader[iStatus])
                {
                    case "F":
                        pro.Status = ProductStatus.Featured;
                        break;
                    case "C":
                        pro.Status = ProductStatus.Cache;
                        break;
                    case "D":
                        if (pro.IsInStock())
                        {
                            pro.Status = ProductStatus.Featured;
                        }
                        else
                        {
                            pro.Status = ProductStatus.Disabled;
                        }
                        break;
                }
            }
            if (iBulk != -1)
            {
                // The Vrac cell is read with Util.StrToBool and always overwrites SaleByWeight;
                // the volume step below can set it to true again.
                pro.SaleByWeight = Util.StrToBool(reader[iBulk]);
            }
            if (iGeneric1Fr != -1)
            {
                // Generic text fields are copied as is, blank cells included.
                pro.TextField1Fr = reader[iGeneric1Fr];
            }
            if (iGeneric2Fr != -1)
            {
                pro.TextField2Fr = reader[iGeneric2Fr];
            }
            if (iGeneric3Fr != -1)
            {
                pro.TextField3Fr = reader[iGeneric3Fr];
            }
            if (iGeneric1En != -1)
            {
                pro.TextField1En = reader[iGeneric1En];
            }
            if (iGeneric2En != -1)
            {
                pro.TextField2En = reader[iGeneric2En];
            }
            if (iGeneric3En != -1)
            {
                pro.TextField3En = reader[iGeneric3En];
            }
            bool isMatrix = false;
            // Matrix handling needs both a MatrixId column and a first-dimension column; a
            // MatrixId of 0 marks an ordinary row.
            if (iMatrixId != -1 && iMatrixDimension1 != -1)
            {
                int matrixId = Util.StrToInt(reader[iMatrixId]);
                if (matrixId != 0)
                {
                    isMatrix = true;
                    // A row whose MatrixId equals its own reference is the parent. It is disabled,
                    // its dimension attribute ids are cached for its children, and it is flagged
                    // deleted so that it is removed rather than saved below.
                    if (matrixId == pro.IdReference)
                    {
                        pro.Status = ProductStatus.Disabled;
                        MatrixDimensions matrixDimensions = new MatrixDimensions();
                        matrixDimensions.Dimension1 = _importHelper.GetAttributId(reader[iMatrixDimension1]);
                        matrixDimensions.Dimension2 = _importHelper.GetAttributId((iMatrixDimension2 == -1) ? null : reader[iMatrixDimension2]);
                        matrixDimensions.Dimension3 = _importHelper.GetAttributId((iMatrixDimension3 == -1) ? null : reader[iMatrixDimension3]);
                        _attributesMatrixCache[matrixId] = matrixDimensions;
                        pro.IsDeleted = true;
                    }
                    else if (_attributesMatrixCache.TryGetValue(matrixId, out var value))
                    {
                        // A child whose parent row came earlier sets its values against the
                        // parent's dimension attributes.
                        _importHelper.SetAttribut(pro, value.Dimension1, reader[iMatrixDimension1]);
                        _importHelper.SetAttribut(pro, value.Dimension2, (iMatrixDimension2 == -1) ? null : reader[iMatrixDimension2]);
                        _importHelper.SetAttribut(pro, value.Dimension3, (iMatrixDimension3 == -1) ? null : reader[iMatrixDimension3]);
                    }
                    else
                    {
                        // Without a known parent, existing attribute values are cleared and values
                        // are set against names built from the matrix id and dimension number,
                        // e.g. "42-1", "42-2" and "42-3".
                        pro.AttributeValues?.Clear();
                        _importHelper.SetAttribut(pro, $"{matrixId}-1", reader[iMatrixDimension1]);
                        _importHelper.SetAttribut(pro, $"{matrixId}-2", (iMatrixDimension2 == -1) ? null : reader[iMatrixDimension2]);
                        _importHelper.SetAttribut(pro, $"{matrixId}-3", (iMatrixDimension3 == -1) ? null : reader[iMatrixDimension3]);
                    }
                }
            }
            if (isMatrix)
            {
                // Matrix rows take their titles only from the title columns, ignoring Title2 and
                // Title3.
                if (iTitle != -1)
                {
                    pro.TitleFr = Util.LowerCaseName(ReaderValueFromReaderOrTemplate(iTitle, reader));
                }
                if (iTitleEn != -1)
                {
                    pro.TitleEn = Util.LowerCaseName(ReaderValueFromReaderOrTemplate(iTitleEn, reader));
                }
            }
            else
            {
                if (iTitle != -1)
                {
                    // Variation rows take the stored title of their parent row when one exists.
                    if (isVariation && _templateValues.ContainsKey(iTitle))
                    {
                        pro.TitleFr = _templateValues[iTitle];
                    }
                    else
                    {
                        // The title is joined with Title2 and Title3, each passed through
                        // Util.LowerCaseName and separated by spaces, then trimmed; a blank part
                        // adds no inner space.
                        string title = Util.LowerCaseName(ReaderValueFromReaderOrTemplate(iTitle, reader))?.Trim();
                        if (iTitle2 != -1)
                        {
                            title = (title + " " + Util.LowerCaseName(reader[iTitle2])).Trim();
                        }
                        if (iTitle3 != -1)
                        {
                            title = (title + " " + Util.LowerCaseName(reader[iTitle3])).Trim();
                        }
                        pro.TitleFr = title;
                    }
                }
                if (iTitleEn != -1)
                {
                    pro.TitleEn = Util.LowerCaseName(ReaderValueFromReaderOrTemplate(iTitleEn, reader));
                }
            }
            // A row that leaves the product with no code, barcode, title, reference or supplier
            // code is listed as skipped, with its cells joined by spaces.
            if (string.IsNullOrWhiteSpace(pro.Code) && string.IsNullOrWhiteSpace(pro.BarCode) && string.IsNullOrWhiteSpace(pro.Title) && pro.IdReference == 0 && string.IsNullOrWhiteSpace(pro.CodeSupplier))
            {
                string[] cells = new string[reader.FieldCount];
                reader.CopyCurrentRecordTo(cells);
                _productsSkipped.Add(string.Join(" ", cells));
                return null;
            }
            // Deleted matrix parents skip attributes, volume, inventory and sub-items.
            if (!pro.IsDeleted)
            {
                // Each file column j with an attribute dropdown sets the attribute whose id is
                // selected there to the cell's value, the id being parsed by Util.StrToInt.
                for (int j = 0; j < ctrlAttributes.Count && j < reader.FieldCount; j++)
                {
                    DropDownList c = ctrlAttributes[j];
                    _importHelper.SetAttribut(pro, Util.StrToInt(c.SelectedValue), reader[j]);
                }
                // A recognised unit replaces the product's unit. A volume of 1 kg is then cleared
                // to no volume and an unknown unit. Otherwise an Is1Kg product becomes sold by
                // weight, and any other positive volume with a known unit marks the product as
                // bulk purchase.
                if (iVolume != -1 && iUnit != -1)
                {
                    string unit = reader[iUnit];
                    if (!string.IsNullOrWhiteSpace(unit))
                    {
                        BulkUnit bulkUnit = ImportProductHelper.ParseUnit(unit);
                        if (bulkUnit != 0)
                        {
                            pro.Unit = bulkUnit;
                        }
                    }
                    pro.Volume = Util.StrToDecimal(reader[iVolume]);
                    if (pro.Volume == 1m && pro.Unit == BulkUnit.Kilogram)
                    {
                        pro.Volume = 0m;
                        pro.Unit = BulkUnit.Unknown;
                    }
                    else if (pro.Is1Kg)
                    {
                        pro.SaleByWeight = true;
                    }
                    else if (pro.Volume > 0m && pro.Unit != 0)
                    {
                        pro.BulkPurchase = true;
                    }
                }
                // Digits up to the first letter form the volume and everything from that letter on
                // forms the unit, so "750ml" gives 750 and "ml", and "1.5 kg" gives "1.5 " and
                // "kg". A blank cell leaves both untouched.
                if (iVolumeAndUnit != -1)
                {
                    string volumeAndUnit = reader[iVolumeAndUnit];
                    if (!string.IsNullOrWhiteSpace(volumeAndUnit))
                    {
                        StringBuilder volumeText = new StringBuilder();
                        StringBuilder unitText = new StringBuilder();
                        StringBuilder current = volumeText;
                        foreach (char ch in volumeAndUnit)
                        {
                            if (char.IsLetter(ch))
                            {
                                current = unitText;
                            }
                            current.Append(ch);
                        }
                        BulkUnit bulkUnit = ImportProductHelper.ParseUnit(unitText.ToString());
                        if (bulkUnit != 0)
                        {
                            pro.Unit = bulkUnit;
                        }
                        pro.Volume = Util.StrToDecimal(volumeText.ToString(), obeyZero: true);
                    }
                }
                // A zero or blank quantity changes nothing. With
                // chkBulkAssignInventoryToReferenceUnit, a product with a volume that is not the
                // bulk reference has its quantity held in _inventoryPerTitleBulk instead of
                // written. Otherwise a differing store quantity is written and counted as a
                // change.
                if (iInventory != -1)
                {
                    decimal qty = Util.StrToDecimal(reader[iInventory], obeyZero: true);
                    if (qty != 0m)
                    {
                        if (chkBulkAssignInventoryToReferenceUnit.Checked && pro.VolumeNormalized > 0m && !pro.IsBulkReference)
                        {
                            _inventoryPerTitleBulk[pro] = qty;
                        }
                        else
                        {
                            ProductInventory inventoryForStore = pro.GetInventoryForStore(IdStore);
                            if (inventoryForStore.Qty != qty)
                            {
                                inventoryChanged = true;
                                inventoryForStore.Qty = qty;
                            }
                        }
                    }
                }
                // Minimum and maximum stock follow the same rule: only a nonzero value that
                // differs from the store's is written and counted as a change.
                if (iQtyMin != -1)
                {
                    decimal qtyMin = Util.StrToDecimal(reader[iQtyMin], obeyZero: true);
                    if (qtyMin != 0m)
                    {
                        ProductInventory inventoryForStore = pro.GetInventoryForStore(IdStore);
                        if (inventoryForStore.QtyMin != qtyMin)
                        {
                            inventoryChanged = true;
                            inventoryForStore.QtyMin = qtyMin;
                        }
                    }
                }
                if (iQtyMax != -1)
                {
                    decimal qtyMax = Util.StrToDecimal(reader[iQtyMax], obeyZero: true);
                    if (qtyMax != 0m)
                    {
                        ProductInventory inventoryForStore = pro.GetInventoryForStore(IdStore);
                        if (inventoryForStore.QtyMax != qtyMax)
                        {
                            inventoryChanged = true;
                            inventoryForStore.QtyMax = qtyMax;
                        }
                    }
                }
                // The sub-item is found by code through Product.Cache, or created and saved with
                // that code as both code and title. It is attached with quantity 1 only when the
                // product has no sub-items yet, so existing ones are never replaced.
                if (iSubItem != -1)
                {
                    string subItemCode = reader[iSubItem];
                    if (!string.IsNullOrWhiteSpace(subItemCode))
                    {
                        Product subItem = Product.Cache(subItemCode);
                        if (subItem == null)
                        {
                            subItem = new Product();
                            subItem.Code = (subItem.TitleFr = subItemCode);
                            subItem.Save();
                        }
                        if (pro.SubItems == null)
                        {
                            pro.SubItems = new Dictionary<int, decimal>();
                        }
                        if (pro.SubItems.Count == 0)
                        {
                            pro.SubItems.Add(subItem.Id, 1m);
                        }
                    }
                }
            }
            // Runs after the in-memory changes above, on InStock as it now stands; the row is
            // listed as skipped and the product is not saved here.
            if (chkDoNotImportIfInventoryIs0.Checked && pro.InStock <= 0m)
            {
                string[] cells = new string[reader.FieldCount];
                reader.CopyCurrentRecordTo(cells);
                _productsSkipped.Add(string.Join(" ", cells));
                return null;
            }
            // A blank title, or a title of "0", rejects the row unless the product carries
            // attribute values.
            if ((string.IsNullOrWhiteSpace(pro.Title) || pro.Title == "0") && pro.AttributeValues == null)
            {
                string[] cells = new string[reader.FieldCount];
                reader.CopyCurrentRecordTo(cells);
                _productsSkipped.Add(string.Join(" ", cells));
                return null;
            }
            // A product is saved when it is new, when something set _dirty, when its inventory
            // changed, or when its JSON differs from the clone. Whether it counts as added or
            // updated depends on its Id before the save; an unchanged product is listed as
            // skipped.
            if (pro.IsDeleted)
            {
                pro.Delete();
            }
            else if (original == null || _dirty || inventoryChanged || Util.SerializedJson(original) != Util.SerializedJson(pro))
            {
                if (pro.Id == 0)
                {
                    _productsAdded.Add(pro.TitleFull);
                }
                else
                {
                    _productsUpdated.Add(pro.TitleFull);
                }
                pro.Save();
            }
            else
            {
                _productsSkipped.Add(pro.TitleFull);
            }
            // A positive unit price is kept under the product's id, read after the save step, for
            // the bulk grouping pass.
            if (iPriceUnit != -1)
            {
                decimal priceUnit = Util.StrToDecimal(reader[iPriceUnit], obeyZero: true);
                if (priceUnit > 0m)
                {
                    _priceUnitLookup[pro.Id] = priceUnit;
                }
            }
            return pro;
        }

        /// <summary>
        /// A value starting with "http" is downloaded into a temp file and imported. Any other
        /// value is a comma- or line-separated list of file names under App_Data/ImportImages. A
        /// name whose resolved path falls outside that folder, e.g. through "..", is reported as
        /// not found and skipped.
        /// </summary>
        private void ImportImageField(Product pro, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (value.StartsWith("http"))
                {
                    string tempFile = Path.GetTempFileName();
                    File.WriteAllBytes(tempFile, _webClient.DownloadData(value));
                    ImportImageFromFilename(pro, tempFile);
                    return;
                }
                string[] fileNames = value.Split(",\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                string folder = Path.GetFullPath(base.Server.MapPath("/App_Data/ImportImages/"));
                // The folder path ends with a separator so that the prefix test cannot accept a
                // sibling folder whose name only starts with the same text.
                if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    folder += Path.DirectorySeparatorChar;
                }
                foreach (string fileName in fileNames)
                {
                    string fullPath = Path.GetFullPath(Path.Combine(folder, fileName));
                    if (!fullPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                    {
                        base.Response.Write("image not found " + fileName + "<br>");
                        continue;
                    }
                    ImportImageFromFilename(pro, fullPath);
                }
            }
        }

        /// <summary>
        /// Opening the file as a Bitmap checks that it is a readable image before its bytes are
        /// uploaded. A file that fails this check is reported as an invalid image, and a missing
        /// file as not found. _dirty is set only when AddPicture returns true.
        /// </summary>
        private void ImportImageFromFilename(Product pro, string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    using (Bitmap image = new Bitmap(filename))
                    {
                        if (pro.AddPicture(global::WebSite.ImageUpload.UploadImage(File.ReadAllBytes(filename))))
                        {
                            _dirty = true;
                        }
                        return;
                    }
                }
                catch (Exception)
                {
                    base.Response.Write($"image invalid for {pro}<br>");
                    return;
                }
            }
            base.Response.Write("image not found " + filename + "<br>");
        }

        /// <summary>
        /// Attached only to existing products in CreateOrUpdateProduct; any change they report
        /// marks the current row as needing a save.
        /// </summary>
        private void Pro_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _dirty = true;
        }

        /// <summary>
        /// Scans the 29 property dropdowns in order and returns the zero-based column of the first
        /// one whose selected value equals property, compared ordinally and case-sensitively;
        /// returns -1 when none does. If two dropdowns pick the same property, the lower column
        /// wins and the other is ignored.
        /// </summary>
        private int GetColumnIndexFor(string property)
        {
            if (lstField1.SelectedValue == property)
            {
                return 0;
            }
            if (lstField2.SelectedValue == property)
            {
                return 1;
            }
            if (lstField3.SelectedValue == property)
            {
                return 2;
            }
            if (lstField4.SelectedValue == property)
            {
                return 3;
            }
            if (lstField5.SelectedValue == property)
            {
                return 4;
            }
            if (lstField6.SelectedValue == property)
            {
                return 5;
            }
            if (lstField7.SelectedValue == property)
            {
                return 6;
            }
            if (lstField8.SelectedValue == property)
            {
                return 7;
            }
            if (lstField9.SelectedValue == property)
            {
                return 8;
            }
            if (lstField10.SelectedValue == property)
            {
                return 9;
            }
            if (lstField11.SelectedValue == property)
            {
                return 10;
            }
            if (lstField12.SelectedValue == property)
            {
                return 11;
            }
            if (lstField13.SelectedValue == property)
            {
                return 12;
            }
            if (lstField14.SelectedValue == property)
            {
                return 13;
            }
            if (lstField15.SelectedValue == property)
            {
                return 14;
            }
            if (lstField16.SelectedValue == property)
            {
                return 15;
            }
            if (lstField17.SelectedValue == property)
            {
                return 16;
            }
            if (lstField18.SelectedValue == property)
            {
                return 17;
            }
            if (lstField19.SelectedValue == property)
            {
                return 18;
            }
            if (lstField20.SelectedValue == property)
            {
                return 19;
            }
            if (lstField21.SelectedValue == property)
            {
                return 20;
            }
            if (lstField22.SelectedValue == property)
            {
                return 21;
            }
            if (lstField23.SelectedValue == property)
            {
                return 22;
            }
            if (lstField24.SelectedValue == property)
            {
                return 23;
            }
            if (lstField25.SelectedValue == property)
            {
                return 24;
            }
            if (lstField26.SelectedValue == property)
            {
                return 25;
            }
            if (lstField27.SelectedValue == property)
            {
                return 26;
            }
            if (lstField28.SelectedValue == property)
            {
                return 27;
            }
            if (lstField29.SelectedValue == property)
            {
                return 28;
            }
            return -1;
        }
    }
}
