/*
 * Pulls the catalogue of a MySQL shop database into the local catalogue whenever the page loads.
 * ImportCategory maps local categories by Ref, creates any unmapped shop category under the root,
 * then links each mapped category to its mapped parent in a second pass. Existing products are
 * indexed by IdReference before ImportProductCategory runs, because both it and the product loop
 * match that index against products_model. Matched active products get a description and a picture
 * through ImportImageAndDescription. Titles without a match are collected in HTML exposed by
 * RenderNotImported.
 */
namespace WebSite.Admin.onetime
{
	using MySql.Data.MySqlClient;
	using Pos.Shared;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Net;
	using System.Text;

	// Importation des données de l'ancienne boutique en ligne dont j'ai accès à la base de données.
	// Toutes les catégories et produits sont importés (les produits sont associés aux categories)

	// Importation des images (parfois non disponibles)
	// Importation des descriptions
	public class ImportProductMediaWeb : AdminPage
	{
		private const string DataBasename = "dalvovex";
		private System.Text.StringBuilder _sbImported = new StringBuilder();
		private System.Text.StringBuilder _sbImportedFuzzy = new StringBuilder();
		private System.Text.StringBuilder _sbNotImported = new StringBuilder();
		/// <summary>
		/// Only nonzero references are added, so a products_model that parses to 0 never matches.
		/// </summary>
		private Dictionary<int, Product> productByRefId = new Dictionary<int, Product>();
		private const string DownloadImagePrefix = "http://www.boutiquedalvovex.example/catalog/images/";
		/// <summary>
		/// Each Render property returns a div that Page_Load opens and closes, so its value is
		/// complete only after Page_Load ends.
		/// </summary>
		public string RenderImported { get { return _sbImported.ToString(); } }
		public string RenderImportedFuzzy { get { return _sbImportedFuzzy.ToString(); } }
		public string RenderNotImported { get { return _sbNotImported.ToString(); } }
		/// <summary>
		/// Shop category id to local category, filled from existing Ref values and then from
		/// categories created in ImportCategory.
		/// </summary>
		private Dictionary<int, Category> _categories = new Dictionary<int, Category>();

		protected void Page_Load(object sender, EventArgs e)
		{
			// These wrappers are closed at the end of Page_Load; the not-imported block gets one
			// title followed by <br> per unmatched product.
			_sbImported.Append("<div class=imported>");
			_sbImportedFuzzy.Append("<div class=importedfuzzy>");
			_sbNotImported.Append("<div class=notimported>");
			Dictionary<string, Product> productByTitle = new Dictionary<string, Product>(StringComparer.CurrentCultureIgnoreCase);
			Dictionary<string, Product> productByNormalizedTitle = new Dictionary<string, Product>(StringComparer.CurrentCultureIgnoreCase);
			Dictionary<Product, string> productToTitle = new Dictionary<Product, string>();
			ImportCategory();

			// Built after ImportCategory but before ImportProductCategory, which looks products up
			// in productByRefId.
			var products = Product.FindAll(false);
			foreach (var product in products)
			{
				if (product.IdReference != 0)
				{
					productByRefId[product.IdReference] = product;
				}
			}
			ImportProductCategory();

			using (var connection = new MySqlConnection("Server=localhost;Database=dalvovex;Uid=root;Pwd=YOUR_PASSWORD;"))
			{
				connection.Open();
				using (MySqlCommand command = new MySqlCommand("SELECT products_name,  products_description,  products_image,  products_model\r\n" +
						"FROM products inner join products_description on products_description.products_id = products.products_id where products_status = 1\r\n" +
						@"and products_model <> ''", connection))
				using (MySqlDataReader dr = command.ExecuteReader())
				{
					while (dr.Read())
					{
						bool imported = false;
						var title = (string)dr["products_name"];
						// products_model is parsed as an integer, with 0 as the fallback, and
						// matched against IdReference.
						int refId = Util.StrToInt(Sql.DbNullToString(dr["products_model"]), 0);
						Product product;
						if (productByRefId.TryGetValue(refId, out product))
						{
							imported = true;
							ImportImageAndDescription(product, dr);
						}



						if (!imported)
						{
							_sbNotImported.Append(title + "<br>");
						}
					}
				}

			}
			_sbImported.Append("</div>");
			_sbImportedFuzzy.Append("</div>");
			_sbNotImported.Append("</div>");
		}

		private void ImportCategory()
		{
			foreach (var category in Db.Categories.Find())
			{
				int refId = Util.StrToInt(category.Ref, 0);
				if (refId != 0)
				{
					// Categories of other imports may share a Ref: the last one read is kept.
					_categories[refId] = category;
				}
			}
			using (var connection = new MySqlConnection("Server=localhost;Database=dalvovex;Uid=root;Pwd=YOUR_PASSWORD;"))
			{
				connection.Open();
				using (MySqlCommand command = new MySqlCommand("SELECT categories.categories_id, categories_image, parent_id, categories_name \r\n" +
					"FROM categories inner join categories_description on categories_description.categories_id = categories.categories_id\r\n" +
					"order by categories.categories_id;", connection))
				using (MySqlDataReader dr = command.ExecuteReader())
				{
					while (dr.Read())
					{
						var id = Sql.DbNullToInt(dr["categories_id"]);
						// Only shop categories without a local mapping are created; mapped ones
						// are left as they are.
						if (!_categories.ContainsKey(id))
						{
							Category c = new Category();
							c.TitleFr = Sql.DbNullToString(dr["categories_name"]);
							c.Ref = id.ToString();
							c.Active = true;
							c.Type = CategoryType.PRODUCT;
							// New categories start under the root; the second query moves them
							// below their parent once every category exists.
							c.IdParent = Oblelor.Database.DatabaseCategory.IdRoot;
							var imageFileName = Sql.DbNullToString(dr["categories_image"]);
							if (!string.IsNullOrWhiteSpace(imageFileName))
							{
								// A failed download throws WebException out of ImportCategory,
								// because nothing on this path catches it.
								c.ImageId = ImportImage(imageFileName);
							}
							c.Save();
							_categories.Add(id, c);
						}
					}
				}

			}
			using (var connection = new MySqlConnection("Server=localhost;Database=dalvovex;Uid=root;Pwd=YOUR_PASSWORD;"))
			{
				connection.Open();
				using (MySqlCommand command = new MySqlCommand("SELECT categories.categories_id,  parent_id FROM categories", connection))
				using (MySqlDataReader dr = command.ExecuteReader())
				{
					while (dr.Read())
					{
						var id = Sql.DbNullToInt(dr["categories_id"]);
						Category category;
						if (_categories.TryGetValue(id, out category))
						{
							var parentId = Sql.DbNullToInt(dr["parent_id"]);
							Category categoryParent;
							// A parent missing from the map leaves the category under its current
							// parent, and a save happens only when the parent changes.
							if (_categories.TryGetValue(parentId, out categoryParent) && category.IdParent != categoryParent.Id)
							{
								category.IdParent = categoryParent.Id;
								category.Save();
							}
						}
					}
				}

			}


		}

		private void ImportProductCategory()
		{
			using (var connection = new MySqlConnection("Server=localhost;Database=dalvovex;Uid=root;Pwd=YOUR_PASSWORD;"))
			{
				connection.Open();
				using (MySqlCommand command = new MySqlCommand("SELECT products_model, categories_id FROM dalvovex.products_to_categories inner join products on products.products_id = products_to_categories.products_id where products_model <> ''", connection))
				using (MySqlDataReader dr = command.ExecuteReader())
				{
					while (dr.Read())
					{
						var idCategory = Sql.DbNullToInt(dr["categories_id"]);
						int refId = Util.StrToInt(Sql.DbNullToString(dr["products_model"]), 0);						
						Product product;
						Category category;
						// Pairs whose product or category is unknown locally are skipped.
						if (productByRefId.TryGetValue(refId, out product) && _categories.TryGetValue(idCategory, out category))
						{
							if (!product.IdCategories.Contains(category.Id))
							{
								product.IdCategories.Add(category.Id);
								// Each newly added category also becomes the default, so the last
								// new pair read for a product sets its default.
								product.IdCategoryDefault = category.Id;
								product.Save();
							}
						}
					}

				}

			}
		}

		/// <summary>
		/// Lowercases, strips accents and splits on space, comma, dash and slash; for example,
		/// "Café-Crème, Noir" gives "cafe creme noir".
		/// </summary>
		private static string Normalized(string input)
		{
			return string.Join(" ", RemoveDiacritics(input.ToLower()).Trim().Split(" ,-/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// Prefix match in either direction, case-sensitive; for example, "abc" matches "abcdef"
		/// but not "xabc".
		/// </summary>
		public static bool IsMatch(string a, string b)
		{
			// équivalent : les strings identiques ou commençant par la valeur d'un autre ou vice - versa
			if (a == null || b == null)
			{
				return false;
			}

			return (a == b || a.StartsWith(b) || b.StartsWith(a));
		}

		private static string RemoveDiacritics(string text)
		{
			// FormD splits an accented letter into its base letter plus a combining mark, such as
			// é into e and an accent; the marks are dropped and the rest is recomposed.
			return string.Concat(
		text.Normalize(NormalizationForm.FormD)
		.Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) !=
										  UnicodeCategory.NonSpacingMark)
		).Normalize(NormalizationForm.FormC);
		}

		private void ImportImageAndDescription(Product product, MySqlDataReader dr)
		{
			// A product that already has a picture is left untouched, description included.
			if (product.PictureId != 0)
			{
				return;
			}
			product.DescriptionFr = (string)dr["products_description"];

			// A WebException from the download is swallowed, so the description set above is still
			// saved without a picture.
			try
			{
				var imagePath = Sql.DbNullToString(dr["products_image"]);
				if (!string.IsNullOrWhiteSpace(imagePath))
				{
					product.PictureId = ImportImage(imagePath);
				}
				else
				{
					// A product without an image path is reported with its title and URL.
					UserMessage.AddMessage(MsgCategory.INVALID, "Page d'image", product.Title, product.GetUrl(), null);
				}
			}
			catch (WebException)
			{ }

			product.Save();
		}

		private int ImportImage(string imagePath)
		{
			using (var webClient = new WebClient())
			{
				// The image path is appended to the fixed prefix, and the id that UploadImage
				// returns for the downloaded bytes is the result.
				var data = webClient.DownloadData(DownloadImagePrefix + imagePath);
				return WebSite.ImageUpload.UploadImage(data, false, Pos.Shared.Images.Type.Active);
			}
		}
	}
}
