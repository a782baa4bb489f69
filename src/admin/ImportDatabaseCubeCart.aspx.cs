/*
 * Rebuilds the local catalogue, initial stock and customers from a source shop's MySQL tables in a
 * single pass, run by Page_Load on every request. It empties local images, categories other than
 * id 1, products, orders and customers, resetting their identity counters. It then imports in
 * dependency order: files, categories, brands, product-image links, products, one stock
 * transaction, customers and finally addresses. Dictionaries map each source id to the local id
 * created for it, so later steps can resolve references. Each map must be filled before a later
 * step reads it, so the steps cannot be reordered. A source row whose reference has no map entry
 * gets a fallback parent or loses that link.
 */
namespace WebSite.Admin
{
    using LumenWorks.Framework.IO.Csv;
    using MySql.Data.MySqlClient;
    using Newtonsoft.Json;
    using Pos.Shared;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI.WebControls;

    public partial class PageImportDatabaseCubeCart : AdminPage
    {
        /// <summary>
        /// Every source query is built from these two values, and TablePrefix is put in front of
        /// each table name.
        /// </summary>
        private const string DataBasename = "briririx";
        private const string TablePrefix = "ij8i_";

        /// <summary>
        /// Source file names are appended to this folder by plain concatenation, so the trailing
        /// separator is required.
        /// </summary>
        private const string ImagePath = @"C:\Users\devuser\Desktop\selvilio\public_html\images\source\";

        protected TextBox txtDatabaseName;
        protected Button cmdCheck;

        /// <summary>
        /// The whole import runs on every page load, postbacks included, without any button press.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            lock (this)
            {
                cmdCheck_Click(null, null);
            }
        }

        protected void cmdCheck_Click(object sender, EventArgs e)
        {
            string connectionString = string.Format("Server=localhost;Database={0};Uid=root;Pwd=PASSWORD_PLACEHOLDER;", DataBasename);

            using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
            {
                sqlConnection.Open();

                // Each map turns a source id into the local id created for it, and imagesByProduct
                // keeps each source product's file ids in the order they were read.
                Dictionary<int, int> categories = new Dictionary<int, int>();
                Dictionary<int, int> images = new Dictionary<int, int>();
                Dictionary<int, int> products = new Dictionary<int, int>();
                Dictionary<int, int> manufacturers = new Dictionary<int, int>(); // brand
                Dictionary<int, List<int>> imagesByProduct = new Dictionary<int, List<int>>();

                // Every subfolder under /i/ is removed before the images table is emptied, so
                // stored image files and image rows are reset together; files sitting directly in
                // /i/ are kept.
                var folder = new DirectoryInfo(MapPath("/i/"));
                foreach (var sub in folder.GetDirectories())
                {
                    sub.Delete(true);
                }
                // Reseeding to 0 on the emptied table makes the next inserted image receive
                // identity 1.
                Sql.ExectSql("delete from images; DBCC CHECKIDENT ('[images]', RESEED, 0)");

                var cmd = new MySqlCommand(string.Format("select * from {0}cubecart_filemanager", TablePrefix), sqlConnection);

                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        int id = Sql.DbNullToInt(rdr["file_id"]);
                        string path = Sql.DbNullToString(rdr["filename"]);
                        string md5hash = Sql.DbNullToString(rdr["md5hash"]);

                        string filePath = ImagePath + path;
                        // A file that is missing on disk gets no entry in images, so any category,
                        // brand or product that points to it ends up without that image.
                        if(File.Exists(filePath))
                        {
                            // The source md5 hash goes along with the bytes, and the returned
                            // value is the local image id that the map records.
                            int idImage = ImageUpload.UploadImage(File.ReadAllBytes(filePath), false, Images.Type.Product, md5hash);
                            // Add throws on a repeated source file_id, which stops the whole
                            // import.
                            images.Add(id, idImage);
                        }
                    }
                }

                // Catégories
                Sql.ExectSql("delete from category where id != 1; DBCC CHECKIDENT ('[category]', RESEED, 1)");
                // Runs after every category except id 1 is deleted and the counter is reseeded to
                // 1. Rows with parent 0 sort first, but ordering by parent id does not ensure that
                // a parent is read before its child. For example, a category whose parent 9 itself
                // has parent 12 is read before category 9 is mapped, so it is placed under the
                // fallback category.
                cmd = new MySqlCommand(string.Format("select * from {0}cubecart_category order by cat_parent_id, cat_id", TablePrefix), sqlConnection);

                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    // The fallback category is created at most once per import, the first time a
                    // row's parent has no entry in categories.
                    Category catImport = null;

                    while (rdr.Read())
                    {
                        Category catAdd = new Category();
                        catAdd.Active = true;
                        catAdd.Type = CategoryType.Product;

                        int catId = Sql.DbNullToInt(rdr["cat_id"]);
                        int idParent = Sql.DbNullToInt(rdr["cat_parent_id"]);
                        catAdd.TitleFr = HttpUtility.HtmlDecode(Sql.DbNullToString(rdr["cat_name"]));

                        // The image column may arrive as bytes or as a string; either way it
                        // becomes UTF-8 bytes that hold the source file id as text.
                        byte[] icone = rdr["cat_image"] as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Sql.DbNullToString(rdr["cat_image"]));
                        if(icone.Length > 0)
                        {
                            // The text is parsed as a number and looked up in images, and a value
                            // with no entry leaves the category without an image.
                            int idCloudImage = Util.StrToInt(System.Text.Encoding.UTF8.GetString(icone));
                            if (images.TryGetValue(idCloudImage, out int idLocalImage))
                            {
                                catAdd.ImageId = idLocalImage;
                            }
                        }

                        // A parent id of 0 marks a top-level category, which is attached to the
                        // local root.
                        if (idParent == 0)
                        {
                            catAdd.IdParent = Oblelor.Database.DatabaseCategory.IdRoot;
                        }
                        else if (categories.ContainsKey(idParent) == false)
                        {
                            if(catImport == null)
                            {
                                catImport = new Category();
                                catImport.IdParent = Oblelor.Database.DatabaseCategory.IdRoot;
                                catImport.Type = CategoryType.Product;
                                catImport.TitleFr = "Importées";
                                catImport.Save();
                            }

                            catAdd.IdParent = catImport.Id;
                        }
                        else
                        {
                            catAdd.IdParent = categories[idParent];
                        }

                        // The id stored in categories is read after Save, and that map is what
                        // later child categories and products resolve against.
                        catAdd.Save();
                        categories.Add(catId, catAdd.Id);
                    }
                }

                // Marques
                cmd = new MySqlCommand(string.Format("select * from {0}cubecart_manufacturers", TablePrefix), sqlConnection);

                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Brands are imported as categories of type Brand, so the earlier category
                        // delete has already cleared brands from a previous run.
                        Category cat = new Category();
                        cat.Active = true;
                        cat.Type = CategoryType.Brand;

                        int idCloud = Sql.DbNullToInt(rdr["id"]);
                        cat.TitleFr = Sql.DbNullToString(rdr["name"]);

                        // An image value of 0 means the brand has no image.
                        int idCloudImage = Sql.DbNullToInt(rdr["image"]);
                        if (idCloudImage != 0 && images.TryGetValue(idCloudImage, out int idLocalImage))
                        {
                            cat.ImageId = idLocalImage;
                        }

                        cat.Save();
                        // manufacturers maps a source brand id to its local category id for the
                        // product step.
                        manufacturers.Add(idCloud, cat.Id);
                    }
                }

                // Relations entre produits et images externes
                cmd = new MySqlCommand(string.Format("select * from {0}cubecart_image_index order by main_img desc", TablePrefix), sqlConnection);

                // Because the query sorts by main_img descending, each product's list starts with
                // its main file id, and the product step makes the first mapped entry its main
                // picture.
                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        int idProduct = Sql.DbNullToInt(rdr["product_id"]);
                        int idCloudImage = Sql.DbNullToInt(rdr["file_id"]);

                        // Link rows with file id 0 are ignored.
                        if(idCloudImage != 0)
                        {
                            if (imagesByProduct.TryGetValue(idProduct, out List<int> imagesImport) == false)
                            {
                                imagesImport = new List<int>();
                                imagesByProduct.Add(idProduct, imagesImport);
                            }
                            imagesImport.Add(idCloudImage);
                        }
                    }
                }

                // Produits
                Sql.ExectSql("delete from products; DBCC CHECKIDENT ('[products]', RESEED, 0)");
                // Runs after the products table is emptied and reseeded, so every product saved
                // here is new.
                cmd = new MySqlCommand(string.Format("select * from {0}cubecart_inventory", TablePrefix), sqlConnection);

                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        Product product = new Product();
                        product.Type = ProductType.Product;

                        int idCloud = Sql.DbNullToInt(rdr["product_id"]);
                        product.Code = Sql.DbNullToString(rdr["product_code"]);
                        product.DescriptionFr = Sql.DbNullToString(rdr["description"]);
                        product.TitleFr = HttpUtility.HtmlDecode(Sql.DbNullToString(rdr["name"]));
                        product.Price = Sql.DbNullToDecimal(rdr["sale_price"]);
                        product.CostMaterial = Sql.DbNullToDecimal(rdr["cost_price"]);
                        product.Weight = Sql.DbNullToDouble(rdr["product_weight"]);

                        // A date_added value that the connector cannot convert is caught here, and
                        // DateCreated then keeps whatever value it already had.
                        try
                        {
                            product.DateCreated = Sql.DbNullToDateTime(rdr["date_added"]);
                        }
                        catch (MySql.Data.Types.MySqlConversionException)
                        {
                        }
                        // A DateCreated still equal to DateTime.MinValue is set to January 1 of
                        // the year the import runs.
                        if (product.DateCreated == DateTime.MinValue)
                        {
                            product.DateCreated = new DateTime(DateTime.Today.Year, 1, 1);
                        }

                        int idCloudCategory = Sql.DbNullToInt(rdr["cat_id"]);
                        // The mapped source category becomes both the default category and an
                        // entry in IdCategories, and an unmapped category leaves the product with
                        // neither.
                        if (categories.TryGetValue(idCloudCategory, out int idLocalCategory))
                        {
                            product.IdCategoryDefault = idLocalCategory;
                            product.IdCategories.Add(idLocalCategory);
                        }

                        int idCloudBrand = Sql.DbNullToInt(rdr["manufacturer"]);
                        // idLocalCategory is reused as the out variable here, and a brand of 0 or
                        // an unmapped brand leaves IdCategoryBrand unset.
                        if (idCloudBrand != 0 && manufacturers.TryGetValue(idCloudBrand, out idLocalCategory))
                        {
                            product.IdCategoryBrand = idLocalCategory;
                        }

                        // The first mapped image becomes PictureId and the others go to
                        // PicturesSecondary, which is created when first needed. For example,
                        // source files [40, 12, 55] with 12 unmapped give the main picture from 40
                        // and one secondary picture from 55.
                        if(imagesByProduct.TryGetValue(idCloud, out List<int> idCloudImages) == true)
                        {
                            foreach (int idCloudImage in idCloudImages)
                            {
                                if (images.TryGetValue(idCloudImage, out int idLocalImage))
                                {
                                    if(product.PictureId == 0)
                                    {
                                        product.PictureId = idLocalImage;
                                    }
                                    else
                                    {
                                        if(product.PicturesSecondary == null)
                                        {
                                            product.PicturesSecondary = new List<int>();
                                        }
                                        product.PicturesSecondary.Add(idLocalImage);
                                    }
                                }
                            }
                        }

                        // The id is recorded after Save, and a repeated source product_id makes
                        // Add throw.
                        product.Save(null, null);
                        products.Add(idCloud, product.Id);
                    }
                }

                // Order lines are deleted before orders, and both counters are reset before the
                // stock transaction is written.
                Sql.ExectSql("delete from orderline; DBCC CHECKIDENT ('[orderline]', RESEED, 0); delete from [order]; DBCC CHECKIDENT ('[order]', RESEED, 0)");

                // Réapprovisionnement
                Transaction trans = new Transaction();
                // Opening stock is recorded as one Return whose lines carry the negated stock
                // level, so a stock of 12 becomes a line of -12.
                trans.Type = TransactionType.Return;
                trans.Notes = "Inventaire initial";
                // A new IdCommit is generated on each run.
                trans.IdCommit = Guid.NewGuid();

                // The transaction is tied to the first active store and the first point of sale of
                // that store. First throws if either is missing, and that happens after products
                // are already saved.
                Oblelor.Store store = Db.Stores.ActiveStores.First();
                trans.IdStore = store.Id;
                trans.IdPOS = PointOfSale.Find().First(p => p.IdStore == trans.IdStore).Id;

                // The inventory table is read again, for id and stock only, and only products
                // created in the product step are found in products.
                cmd = new MySqlCommand(string.Format("select product_id , stock_level from {0}cubecart_inventory", TablePrefix), sqlConnection);

                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        decimal stockLevel = Sql.DbNullToDecimal(rdr["stock_level"]);

                        // Rows with zero or negative stock add no line.
                        if (stockLevel > 0)
                        {
                            int idProduct = Sql.DbNullToInt(rdr["product_id"]);

                            if (products.TryGetValue(idProduct, out int idLocal))
                            {
                                Product product = Product.Cache(idLocal);
                                trans.AddLine(product, -stockLevel);
                            }
                        }
                    }
                }

                // All stock lines are stored by this single Save.
                trans.Save();

                // Clients
                Dictionary<int, Customer> customers = new Dictionary<int, Customer>();
                // customers holds the Customer objects rather than ids, so the address step can
                // change them and save them again.
                Sql.ExectSql("delete from customer; DBCC CHECKIDENT ('[customer]', RESEED, 0);");

                // The left join keeps customers whose country matches no row, and the joined name
                // column fills both Country and ShipCountry.
                cmd = new MySqlCommand(string.Format("select * from {0}cubecart_customer left join ij8i_cubecart_geo_country on id = country", TablePrefix), sqlConnection);

                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        Customer customer = new Customer();
                        customer.Email = Sql.DbNullToString(rdr["email"]);
                        customer.FirstName = Sql.DbNullToString(rdr["first_name"]);
                        customer.LastName = Sql.DbNullToString(rdr["last_name"]);
                        customer.Phone = Util.PhoneNormalized(Sql.DbNullToString(rdr["phone"]));
                        customer.Cell = Util.PhoneNormalized(Sql.DbNullToString(rdr["mobile"]));
                        // The registered column is read as Unix time and stored as LastLogIn.
                        customer.LastLogIn = Util.UnixTimeToDateTime(Sql.DbNullToInt(rdr["registered"]));
                        customer.Salt = Sql.DbNullToString(rdr["salt"]);
                        // Salt and password are copied exactly as stored in the source.
                        customer.Password = Sql.DbNullToString(rdr["password"]);
                        customer.Country = customer.ShipCountry = Sql.DbNullToString(rdr["name"]);
                        // The newsletter flag comes from the site default, not from the source.
                        customer.Newsletter = Settings.Current.NewsletterSubscribeByDefault;
                        customer.Save();

                        int idCloud = Sql.DbNullToInt(rdr["customer_id"]);
                        // Add throws on a repeated source customer id.
                        customers.Add(idCloud, customer);
                    }
                }

                // Billing rows sort before non-billing rows, so a customer's billing address is
                // already set when the other addresses are compared with it.
                cmd = new MySqlCommand(string.Format("select * from {0}cubecart_addressbook order by 'default' desc, billing desc", TablePrefix), sqlConnection);
                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        int idCustomerCloud = Sql.DbNullToInt(rdr["customer_id"]);

                        // Address rows for customer ids that were not imported are ignored.
                        if(customers.TryGetValue(idCustomerCloud, out Customer customer))
                        {
                            // Adresse primaire
                            if (Sql.DbNullToInt(rdr["billing"]) == 1)
                            {
                                // A billing row overwrites the main address, so with several
                                // billing rows the last one read wins.
                                customer.Address1 = Sql.DbNullToString(rdr["line1"]);
                                customer.Address2 = Sql.DbNullToString(rdr["line2"]);
                                customer.City = Sql.DbNullToString(rdr["town"]);
                                customer.Province = Sql.DbNullToString(rdr["state"]);
                                customer.PostalCode = Sql.DbNullToString(rdr["postcode"]);
                            }
                            else
                            {
                                string address1 = Sql.DbNullToString(rdr["line1"]);
                                // A non-billing row whose first line equals the billing first line
                                // counts as the same address: the flag is cleared and continue
                                // skips the save for that row.
                                if (address1 == customer.Address1)
                                {
                                    customer.IsShipAddressDifferent = false;
                                    continue;
                                }
                                else
                                {
                                    // Otherwise the row fills the shipping fields. A later
                                    // differing row replaces them, while a later matching row
                                    // clears the flag and leaves these fields unchanged.
                                    customer.IsShipAddressDifferent = true;
                                    customer.ShipAddress1 = address1;
                                    customer.ShipAddress2 = Sql.DbNullToString(rdr["line2"]);
                                    customer.ShipCity = Sql.DbNullToString(rdr["town"]);
                                    customer.ShipProvince = Sql.DbNullToString(rdr["state"]);
                                    customer.ShipPostalCode = Sql.DbNullToString(rdr["postcode"]);
                                }
                            }

                            // The customer is saved once for each address row that reaches this
                            // point.
                            customer.Save();
                        }
                    }
                } 
            }
        }
    }
}
