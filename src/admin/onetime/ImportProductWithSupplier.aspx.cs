/*
 * Imports products from a tab-separated export whose rows are either group headers or product
 * lines. "Fournisseur:" rows set the current brand and "Département:" rows the current product
 * category, both resolved or created through GetCategory and its cache. Every other non-blank row
 * updates or creates the product with that barcode, saving only when a field changed. With the
 * inventory box checked, orders and order lines are emptied first, and listed products get their
 * inventories cleared and quantities recorded in transactions of up to 100 lines. Afterwards,
 * stocked products absent from those quantities are cleared too.
 */
namespace WebSite.Admin.onetime
{
	using Oblelor.Database;
	using LumenWorks.Framework.IO.Csv;
	using System.Data.SqlClient;
	using Pos.Shared;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Linq;

	public class ImportProductWithSupplier : AdminPage
	{
		protected FileUpload file;
		protected CheckBox chkUtf8;
		protected CheckBox chkInventory;
		protected Button cmdImport;
		/// <summary>
		/// Keys from GetCategoryKey mapped to ids, for both PRODUCT and BRAND categories; the first
		/// id seen for a key is kept.
		/// </summary>
		private Dictionary<string, int> _categoryCache;
		private Dictionary<string, Product> _productsByBarCode;

		protected void Page_Load(object sender, EventArgs e)
		{
		}

		public Encoding Encoding
		{
			get { return this.chkUtf8.Checked ? Encoding.UTF8 : Encoding.Default; }
		}

		protected void cmdImport_Click(object sender, EventArgs e)
		{
			if (this.file.HasFile)
			{
				var tempFileName = Path.GetTempFileName();
				this.file.SaveAs(tempFileName);
				// hasHeaders is true, so the first line is taken as the header row, with tab as
				// the delimiter.
				CsvReader reader = new CsvReader(new StreamReader(tempFileName, this.Encoding), true, '\t');
				// The first data record is read here; the loop below processes it before reading
				// the next.
				if (!reader.ReadNextRecord())
				{
					UserMessage.AddMessage(MsgCategory.ERROR, "Impossible de lire le fichier");
					return;
				}

				// process categories
				_categoryCache = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				foreach (var category in this.Db.Categories.FindByType(CategoryType.PRODUCT))
				{
					var key = GetCategoryKey(category.Title, CategoryType.PRODUCT);
					if (!this._categoryCache.ContainsKey(key))
					{
						this._categoryCache.Add(key, category.Id);
					}
				}
				foreach (var category in this.Db.Categories.FindByType(CategoryType.BRAND))
				{
					var key = GetCategoryKey(category.Title, CategoryType.BRAND);
					if (!this._categoryCache.ContainsKey(key))
					{
						this._categoryCache.Add(key, category.Id);
					}
				}
				// Barcodes match case-insensitively, and the first product per barcode is kept.
				_productsByBarCode = new Dictionary<string, Product>(StringComparer.InvariantCultureIgnoreCase);
				foreach (var product in Product.FindAll(false))
				{
					if (!string.IsNullOrWhiteSpace(product.BarCode))
					{
						if (!this._productsByBarCode.ContainsKey(product.BarCode))
						{
							this._productsByBarCode.Add(product.BarCode, product);
						}
					}
				}

				int brandCurrent = 0;
				int categoryCurrent = 0;
				if (chkInventory.Checked)
				{
					// Deletes every order line and order and reseeds both identities with DBCC
					// CHECKIDENT; order lines are deleted before orders.
					Sql.ExectSql("delete from [orderline];   DBCC CHECKIDENT ([orderline], RESEED, 0)");
					Sql.ExectSql("delete from [order];   DBCC CHECKIDENT ([order], RESEED, 0)");
				}

				Transaction transaction = StartNewTransaction();
				// Ids of products given a positive quantity, used after the loop to find stocked
				// products that the file left out.
				HashSet<int> productWithInventory = new HashSet<int>();

				do
				{
					var line = reader[0];
					if (!string.IsNullOrWhiteSpace(line))
					{
						if (line == "Fournisseur:")
						{
							var brand = reader[1];
							if (!string.IsNullOrWhiteSpace(brand))
							{
								brandCurrent = this.GetCategory(brand, CategoryType.BRAND);
							}
						}
						else if (line == "Département:")
						{
							var category = reader[1];
							if (!string.IsNullOrWhiteSpace(category))
							{
								categoryCurrent = this.GetCategory(category, CategoryType.PRODUCT);
							}
						}
						else
						{
							var barcode = line;
							var codeCrm = reader[1];
							var nom = reader[2];
							var inventory = Util.StrToDecimal(reader[3]);
							// A leading '$' is stripped before conversion; for example, "$12.50"
							// becomes 12.50.
							var coutUnitaire = Util.StrToDecimal(reader[4].TrimStart('$'));
							var prix = Util.StrToDecimal(reader[5].TrimStart('$'));

							// Each product row is echoed into the response as it is processed.
							Response.Write($"{barcode} {nom} [brand:{brandCurrent}] [[cat:{categoryCurrent}]] cost/price:{coutUnitaire}/{prix}. Inv: {inventory} <br>");

							Product prod;
							bool save = false;
							// An unknown barcode creates a new product, which is then always
							// saved.
							if (!_productsByBarCode.TryGetValue(barcode, out prod))
							{
								prod = new Product();
								prod.Barcodes = barcode;
								save = true;
							}
							if (prod.IdCategoryBrand != brandCurrent)
							{
								prod.IdCategoryBrand = brandCurrent;
								save = true;
							}
							if (prod.IdCategoryDefault != categoryCurrent)
							{
								prod.IdCategoryDefault = categoryCurrent;
								save = true;
							}
							// The default category is also added to the category set; with no
							// "Département:" row seen yet, this adds 0.
							if (!prod.IdCategories.Contains(prod.IdCategoryDefault))
							{
								prod.IdCategories.Add(prod.IdCategoryDefault);
								save = true;
							}
							var titleFr = nom;
							if (brandCurrent != 0)
							{
								// The name goes through UtilWeb.Replace with the brand's French
								// title and a null replacement, case-insensitively, then through
								// CleanText.
								titleFr = UtilWeb.CleanText(UtilWeb.Replace(nom, Db.Categories.Get(brandCurrent).TitleFr, null, StringComparison.CurrentCultureIgnoreCase));
							}
							if (titleFr != prod.TitleFr)
							{
								prod.TitleFr = titleFr;
								save = true;
							}
							if (prod.Code != codeCrm)
							{
								prod.Code = codeCrm;
								save = true;
							}
							if (prod.Price != prix)
							{
								prod.Price = prix;
								save = true;
							}
							if (prod.CostMaterial != coutUnitaire)
							{
								prod.CostMaterial = coutUnitaire;
								save = true;
							}
							// With the inventory option on, every listed product has its
							// inventories cleared and is saved, even when it is given no quantity.
							if (chkInventory.Checked)
							{
								prod.Inventories = null;
								save = true;
							}
							if (save)
							{
								prod.Save();
							}
							if (chkInventory.Checked && inventory > 0)
							{
								// Joue une stratégie en deux temps :
								// 1- chargement de tous les produits (done) puis mise à 0 de tous les produits pas dans la liste des 'productWithInventory'.
								// Enregistrer la quantité du produit dans la transaction
								productWithInventory.Add(prod.Id);
								transaction.AddLine(prod, -inventory);

								// For example, 250 stocked rows are saved in batches at 100 and
								// 200, and the remaining 50 are saved after the loop.
								if (transaction.Lines.Count == 100)
								{
									transaction.Save();
									transaction = StartNewTransaction();
								}
							}
						}
					}
				} while (reader.ReadNextRecord());
				if (chkInventory.Checked)
				{
					// 2 on setzéro les produits pas dans la liste.
					foreach (var product in Product.FindAll(false).Where(p=>p.InStock != 0 && !productWithInventory.Contains(p.Id)))
					{
						product.Inventories = null;
						product.Save();
					}
					
					// Saved after the zeroing pass, even when it holds no lines.
					transaction.Save();
				}
			}
		}

		private Transaction StartNewTransaction()
		{
			Transaction transaction = new Transaction();
			transaction.Type = TransactionType.INVENTORY;
			transaction.IdStore = Settings.IdStoreDefault;
			// IdPOS is fixed at 1 for every transaction this page creates.
			transaction.IdPOS = 1;
			return transaction;
		}

		private int GetCategory(string categoryName, CategoryType type)
		{
			if (string.IsNullOrWhiteSpace(categoryName))
			{
				return 0;
			}
			// The cache is checked with the untrimmed name, while the database search below uses
			// the trimmed one.
			var key = this.GetCategoryKey(categoryName, type);
			int categoryId;
			if (this._categoryCache.TryGetValue(key, out categoryId))
			{
				return categoryId;
			}
			categoryName = categoryName.Trim();
			// find by title in DB
			var category = Db.Categories.FindByType(type).FirstOrDefault(c => string.Equals(c.Title, categoryName, StringComparison.CurrentCultureIgnoreCase));
			if (category == null)
			{
				// create category
				category = new Category();
				category.Active = true;
				category.Type = type;
				// Created under the root category with a normalized-case title.
				category.TitleFr = Util.LowerCaseName(categoryName);
				category.IdParent = Oblelor.Database.DatabaseCategory.IdRoot;
				category.Save();
			}

			// Add cannot collide here, because TryGetValue already missed this key.
			this._categoryCache.Add(key, category.Id);
			return category.Id;
		}
		private string GetCategoryKey(string categoryName, CategoryType type)
		{
			// Appending the type keeps a brand and a product category with the same title apart;
			// for example, "Outils-PRODUCT" and "Outils-BRAND" are separate keys.
			return Util.LowerCaseName($"{categoryName}-{type}");
		}
	}
}
