/*
 * Copies a product catalogue from an OpenCart MySQL database into the site's own products, brands
 * and categories. On every load the page probes which table prefix the source database uses, and
 * the import button then runs four passes in a fixed order: base products, descriptions and
 * titles, extra images, then category links. The first pass fills _openCartIdLookup with source
 * product_id to Product, and the later passes only touch products found there, so they must run
 * after it in the same request. Brands and categories are created on demand from the source tables
 * and cached by source id, which is kept in Category.Ref.
 */
using Oblelor;
using Oblelor.Admin.Import;
using MySql.Data.MySqlClient;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin.onetime
{
    /// <summary>
    /// This has been used once. Code is here in case is usefull in the future
    /// </summary>
    public partial class ImportOpenCart : AdminPage
    {
        /// <summary>
        /// Tried in this order by DetectTablePrefix, and the first prefix whose product table
        /// answers wins.
        /// </summary>
        private readonly string[] _prefixChoice = new[] { "oc3_", "oc2_", "oc_" };

        /// <summary>
        /// Null when no database name was entered or detection failed; string concatenation then
        /// turns null into nothing, so queries name the bare "product" table.
        /// </summary>
        private string _tablePrefix;
        /// <summary>
        /// Keyed by OpenCart product_id and filled only by ImportRawProduct, for both new and
        /// already existing products; the other passes skip any source row whose id is missing
        /// here.
        /// </summary>
        private readonly Dictionary<int, Product> _openCartIdLookup = new Dictionary<int, Product>();

        /// <summary>
        /// Runs on every request, postbacks included, so the button handlers see the prefix for the
        /// credentials currently in the text boxes; a detection failure becomes a user message and
        /// leaves the prefix null.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                _tablePrefix = DetectTablePrefix();
            }
            catch (Exception err)
            {
                UserMessage.AddMessage(MsgCategory.Error, "Détection d'OpenCart", err.Message);
            }
        }

        /// <summary>
        /// Read fresh from the text boxes each time, always against localhost with a utf8 charset.
        /// </summary>
        public string ConnectionString => "Server=localhost;Database=" 
                        + txtDbName.Text + ";Uid=" + txtDbUsername.Text + ";Pwd=" + txtDebPassword.Text + ";CharSet=utf8";

        /// <summary>
        /// Each call opens a new connection that the caller must dispose; the nested lookups in
        /// GetCategory depend on this because an outer reader may still be open.
        /// </summary>
        private MySqlConnection GetConnectionOpen()
        {
            // Must run before the connection string is built, since ConnectionString reads the
            // password box and this writes a fixed value back into it when it is blank.
            if (string.IsNullOrWhiteSpace(txtDebPassword.Text))
            {
                txtDebPassword.Text = "DB_PASSWORD_PLACEHOLDER";
            }

            var cnn = new MySqlConnection(ConnectionString);
            cnn.Open();
            return cnn;
        }

        /// <summary>
        /// Opens a connection per candidate and counts its product table; the first query that
        /// succeeds returns that prefix. For example, if only oc_product exists, the oc3_ and oc2_
        /// attempts fail with a "doesn't exist" message and "oc_" is returned. Any other error,
        /// such as refused credentials, is rethrown, and if every prefix is missing an
        /// OblelorException is thrown. An empty database name returns null without connecting.
        /// </summary>
        public string DetectTablePrefix()
        {
            if(string.IsNullOrWhiteSpace(txtDbName.Text))
            {
                return null;
            }

            foreach (string tryPrefix in _prefixChoice)
            {
                try
                {
                    using (var cnn = GetConnectionOpen())
                    {
                        using (var command = new MySqlCommand("select count(*) from " + tryPrefix + "product", cnn))
                        {
                            // Only success matters here; the count itself is not read.
                            command.ExecuteNonQuery();
                            return tryPrefix;
                        }
                    }
                }
                catch (Exception err)
                {
                    // Only a missing table moves on to the next prefix; any other failure ends
                    // detection.
                    if(!err.Message.Contains("doesn't exist"))
                    {
                        throw;
                    }
                }
            }

            throw new OblelorException("Aucune tables trouvé");
        }

        /// <summary>
        /// Uses the prefix found in Page_Load and reports the product count returned by
        /// ExecuteScalar; any error is shown as a message instead of propagating.
        /// </summary>
        protected void cmdTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                // test connection
                using (var cnn = GetConnectionOpen())
                {
                    using (var command = new MySqlCommand("select count(*) from " + _tablePrefix + "product", cnn))
                    {
                        UserMessage.AddMessage(MsgCategory.Success, $"Il y a {command.ExecuteScalar()} produits");
                    }
                }
            }
            catch (Exception err)
            {
                UserMessage.AddMessage(MsgCategory.Error, err.Message);
            }
        }

        /// <summary>
        /// The order is required: the three later passes look products up in _openCartIdLookup,
        /// which only ImportRawProduct fills.
        /// </summary>
        protected void cmdImportProduct_Click(object sender, EventArgs e)
        {
            ImportRawProduct();
            ImportDescription();
            ImportImages();
            ImportCategory();
        }

        /// <summary>
        /// Reads every source product sorted by model and matches it to a local product by
        /// IdReference through ProductLookup. Existing products are counted as updates but their
        /// fields are not overwritten; new ones get the source id, model as Code, price and a brand
        /// from GetManufacturer. Every product, new or old, is registered in _openCartIdLookup, and
        /// the main image is attached only while the product has no picture yet.
        /// </summary>
        private void ImportRawProduct()
        {
            int nbSkip = 0;
            int nbNew = 0;
            int nbUpdate = 0;

            var productLookup = new ProductLookup(new DatabaseProduct(Db.Products, Settings));

            using (var cnn = GetConnectionOpen())
            {
                using (var command = new MySqlCommand("SELECT product_id, model, image, price, manufacturer_id FROM " + _tablePrefix + "product order by model", cnn))
                {
                    // A very long timeout so large catalogues are not cut off mid-read.
                    command.CommandTimeout = 1000000;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int openCartId = Sql.DbNullToInt(reader["product_id"]);

                            Product p = productLookup.GetByRef(openCartId);
                            if (p != null)
                            {
                                nbUpdate++;
                            }
                            else
                            {
                                p = new Product(true);
                                p.IdReference = openCartId;
                                p.Code = Sql.DbNullToString(reader["model"]);
                                p.Price = Sql.DbNullToDecimal(reader["price"]);

                                // A manufacturer_id of 0 yields brand 0, meaning no brand;
                                // otherwise the brand category is created the first time it is
                                // seen.
                                p.IdCategoryBrand = GetManufacturer(Sql.DbNullToInt(reader["manufacturer_id"]));

                                nbNew++;
                                // Registers the new product so a later row with the same source id
                                // is found by GetByRef instead of creating a second product.
                                productLookup.AddProduct(p);
                            }

                            _openCartIdLookup[openCartId] = p;

                            // Only products without a main picture get the source image, so
                            // running the import again does not attach it a second time.
                            if (p.PictureId == 0)
                            {
                                string imagePath = Sql.DbNullToString(reader["image"]);
                                if (AddImageToProduct(p, imagePath))
                                {
                                    // In this pass, Save is called only when a picture was
                                    // actually attached.
                                    p.Save();
                                }
                            }
                        }

                        UserMessage.AddMessage(MsgCategory.Success, $"Importation des produits. Nouveaux: {nbNew}, mise à jour: {nbUpdate}, ignoré: {nbSkip}");
                    }
                }
            }
        }

        /// <summary>
        /// Copies each product_description row onto the matching product: language_id 1 fills the
        /// English fields, 2 the French ones, and other languages are ignored. Titles are written
        /// only while the product's Title is empty, and the product is saved once per row, only if
        /// some value changed.
        /// </summary>
        private void ImportDescription()
        {
            using (var cnn = GetConnectionOpen())
            {
                using (var command = new MySqlCommand("SELECT product_id, language_id, name, description FROM " + _tablePrefix + "product_description", cnn))
                {
                    command.CommandTimeout = 1000000;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var openCartId = Sql.DbNullToInt(reader["product_id"]);
                            if (_openCartIdLookup.TryGetValue(openCartId, out Product p))
                            {
                                int languageId = Sql.DbNullToInt(reader["language_id"]);
                                bool changed = false;

                                var description = Sql.DbNullToString(reader["description"]);
                                // Entities such as &lt; are decoded before comparing, so text that
                                // already matches the stored description counts as unchanged and
                                // causes no save.
                                description = System.Web.HttpUtility.HtmlDecode(description);

                                if (languageId == 1)
                                {
                                    if(p.DescriptionEn != description)
                                    {
                                        p.DescriptionEn = description;
                                        changed = true;
                                    }
                                }
                                else if (languageId == 2)
                                {
                                    if (p.DescriptionFr != description)
                                    {
                                        p.DescriptionFr = description;
                                        changed = true;
                                    }
                                }

                                // if title is empty, try to add one

                                if (string.IsNullOrEmpty(p.Title))
                                {
                                    var title = Sql.DbNullToString(reader["name"]);
                                    title = System.Web.HttpUtility.HtmlDecode(title);

                                    if (languageId == 1)
                                    {
                                        if (p.TitleEn != title)
                                        {
                                            p.TitleEn = title;
                                            changed = true;
                                        }

                                    }
                                    else if (languageId == 2)
                                    {
                                        if (p.TitleFr != title)
                                        {
                                            p.TitleFr = title;
                                            changed = true;
                                        }
                                    }
                                }

                                if (changed)
                                {
                                    p.Save();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks every product_image row ordered by product_id and then sort_order, so extra
        /// pictures are attached in the source's display order. Each picture that AddImageToProduct
        /// accepts is saved at once and counted, and the count is reported only when it is above
        /// zero.
        /// </summary>
        private void ImportImages()
        {
            int nbImages = 0;

            using (var cnn = GetConnectionOpen())
            {
                using (var command = new MySqlCommand("select * from " + _tablePrefix + "product_image order by product_id, sort_order", cnn))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int openCartId = Sql.DbNullToInt(reader["product_id"]);
                            if (_openCartIdLookup.TryGetValue(openCartId, out Product p))
                            {
                                string imagePath = Sql.DbNullToString(reader["image"]);
                                if (AddImageToProduct(p, imagePath))
                                {
                                    p.Save();
                                    nbImages++;
                                }
                            }
                        }
                    }
                }
            }

            if (nbImages > 0)
            {
                UserMessage.AddMessage(MsgCategory.Notice, $"Importé {nbImages} images");
            }
        }

        /// <summary>
        /// Links each product to the local category mapped from its OpenCart category. A category
        /// that is not yet in IdCategoriesComplete becomes the default category and is added to
        /// IdCategories, which is created when null, and the product is saved. With several new
        /// categories for one product, the last row read ends up as the default.
        /// </summary>
        private void ImportCategory()
        {
            using (var cnn = GetConnectionOpen())
            {
                using (var command = new MySqlCommand("select product_id, category_id from " + _tablePrefix + "product_to_category", cnn))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var openCartId = Sql.DbNullToInt(reader["product_id"]);
                            if (_openCartIdLookup.TryGetValue(openCartId, out Product p))
                            {
                                int c = GetCategory(Sql.DbNullToInt(reader["category_id"]));
                                if (!p.IdCategoriesComplete.Contains(c))
                                {
                                    p.IdCategoryDefault = c;
                                    (p.IdCategories ?? (p.IdCategories = new HashSet<int>())).Add(c);
                                    p.Save();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an OpenCart category id, as a string matching Category.Ref, to the local category
        /// id; it is loaded lazily on the first lookup.
        /// </summary>
        Dictionary<string, int> _lookupCategory;

        /// <summary>
        /// Resolves an OpenCart category to a local one, creating it and its missing ancestors when
        /// needed. Id 0 means root. On a cache miss it reads parent_id and resolves the parent
        /// first by recursion, so parents always exist before their children. For example, with 20
        /// under 18 and 18 under 0, GetCategory(20) calls GetCategory(18), which calls
        /// GetCategory(0) and gets root; 18 is then created under root and 20 under 18. An id that
        /// has no source row falls back to root.
        /// </summary>
        private int GetCategory(int idCategoryOpenCart)
        {
            if (idCategoryOpenCart == 0)
            {
                return Oblelor.Database.DatabaseCategory.IdRoot; // default
            }

            // initialiser lookup
            if (_lookupCategory == null)
            {
                _lookupCategory = new Dictionary<string, int>();
                // Seeds the cache with local categories that carry a Ref, so categories created by
                // an earlier import are reused rather than duplicated.
                foreach (Category c in Db.Categories.FindByType(CategoryType.Category))
                {
                    if (c.Ref != null)
                    {
                        _lookupCategory[c.Ref] = c.Id;
                    }
                }
            }

            // cherche dans le lookup si catégorie est déjà lookup
            if (_lookupCategory.TryGetValue(idCategoryOpenCart.ToString(), out int idCategory))
            {
                return idCategory;
            }

            // si non trouvé, on prend dans la db
            // on vajoute la catégorie dans la db
            // on ajoute dans le lookup si parent n'existe pas

            using (var cnn = GetConnectionOpen())
            {
                using (var command = new MySqlCommand($"select parent_id from {_tablePrefix}category where category_id = {idCategoryOpenCart}", cnn))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var c = new Category();
                            c.Type = CategoryType.Category;

                            // The recursive call opens its own connection, because this
                            // connection's reader is still open.
                            c.IdParent = GetCategory((int)reader["parent_id"]);
                            c.Ref = idCategoryOpenCart.ToString();
                            // Fills the titles and descriptions before Save, so the category is
                            // stored with its text in a single save.
                            GetCategoryTitle(idCategoryOpenCart, c);
                            c.Save();

                            // Cached right after Save so that other children of this category
                            // reuse the new id.
                            _lookupCategory[c.Ref] = c.Id;
                            return c.Id;
                        }
                    }
                }
            }
            return Oblelor.Database.DatabaseCategory.IdRoot;  // default
        }

        /// <summary>
        /// Copies the category_description rows onto the category: language_id 2 goes to the French
        /// fields and every other language to the English fields, so a later row overwrites an
        /// earlier one for the same side. Only the description is HTML-decoded; the name is used as
        /// read.
        /// </summary>
        private void GetCategoryTitle(int idCategoryOpenCart, Category category)
        {
            using (var cnn = GetConnectionOpen())
            {
                using (var command = new MySqlCommand($"SELECT language_id, name, description FROM {_tablePrefix}category_description where category_id = {idCategoryOpenCart}", cnn))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var title = Sql.DbNullToString(reader["name"]);
                            var description = System.Web.HttpUtility.HtmlDecode(Sql.DbNullToString(reader["description"]));
                            int idLanguage = Sql.DbNullToInt(reader["language_id"]);

                            if (idLanguage == 2)
                            {
                                category.TitleFr = title;
                                category.DescriptionFr = description;
                            }
                            else
                            {
                                category.TitleEn = title;
                                category.DescriptionEn = description;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an OpenCart manufacturer id, as a string matching Category.Ref, to a local brand
        /// category id; it is loaded lazily.
        /// </summary>
        private Dictionary<string, int> _lookUpManufacturer;

        /// <summary>
        /// Returns the local brand id for an OpenCart manufacturer. Id 0, or an id with no row in
        /// the manufacturer table, gives 0, meaning no brand. On a cache miss it creates a Brand
        /// category whose French title is the manufacturer name and whose Ref is the source id,
        /// then caches it.
        /// </summary>
        private int GetManufacturer(int idOpenCart)
        {
            if(idOpenCart == 0)
            {
                return 0; // no brand
            }

            // initialiser lookup
            if(_lookUpManufacturer == null)
            {
                _lookUpManufacturer = new Dictionary<string, int>();
                foreach(Category c in Db.Categories.FindByType(CategoryType.Brand))
                {
                    if(c.Ref != null)
                    {
                        _lookUpManufacturer[c.Ref] = c.Id;
                    }
                }
            }

            // cherche dans le lookupo si manufacturer est déjà lookup
            if(_lookUpManufacturer.TryGetValue(idOpenCart.ToString(), out int idCategory))
            {
                return idCategory;
            }

            // si non trouvé, on prend dans la db
            // on vajoute la catégorie dans la db
            // on ajoute dans le lookup

            using (var cnn = GetConnectionOpen())
            {
                using (var command = new MySqlCommand($"select name from {_tablePrefix}manufacturer where manufacturer_id = {idOpenCart}", cnn))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var c = new Category();
                            c.Type = CategoryType.Brand;
                            c.TitleFr = (string)reader[0];
                            c.Ref = idOpenCart.ToString();
                            c.Save();

                            _lookUpManufacturer[c.Ref] = c.Id;
                            return c.Id;
                        }
                    }
                }
            }
            return 0;  // no brand
        }

        /// <summary>
        /// Attaches one source image to a product and reports whether the product accepted it; the
        /// caller decides whether to save. A blank path, a path MapPath rejects or a file that does
        /// not exist returns false, and only the MapPath failure is reported to the user. The
        /// OpenCart image path is resolved relative to the site root, so the image files must be
        /// present under the web root. Otherwise the bytes are uploaded through
        /// ImageUpload.UploadImage and the new picture id is passed to AddPicture, whose result is
        /// returned.
        /// </summary>
        private bool AddImageToProduct(Product p, string strImage)
        {
            if(string.IsNullOrWhiteSpace(strImage))
            {
                return false;
            }

            string path;
            try
            {
                path = Server.MapPath("/" + strImage);
            }
            catch(Exception err)
            {
                UserMessage.AddMessage(MsgCategory.Error, err.Message, $"Impossible d'importé l'image '{strImage}' pour le produit {p}");
                return false;
            }

            if (File.Exists(path))
            {
                var bytes = File.ReadAllBytes(path);
                int picId = ImageUpload.UploadImage(bytes, true);
                return p.AddPicture(picId);
            }
            return false;
        }
    }
}
