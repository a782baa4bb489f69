/*
 * Imports a shop's catalogue from its MySQL tables into local records. Suppliers, categories and
 * brands become Category records, attribute groups and their values become Attribut records, and
 * each stock row becomes a Product, followed by one inventory transaction. Each Import method
 * first fills a dictionary field with the local records that already carry a source id. It then
 * creates and saves only the source rows whose id is missing, so a rerun does not duplicate them
 * but does not update them either. The product step resolves supplier, brand, category and
 * attribute ids only through those dictionaries, so it has to run after the other four.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblelor.Api;
using System.Web;
using System.Web.SessionState;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using Oblelor;
using System.IO;
using Oblelor.Admin.Import;
using Pos.Shared;
using WebSite;
using Newtonsoft.Json;


namespace WebSite.Admin.import.PrestaShop
{
    public class ApiPrestaShopImportProducts : ApiBaseJson, IReadOnlySessionState, IRequiresSessionState
    {


        /// <summary>
        /// Source id to local Category, filled by ImportManufacturer, ImportSuppliers and
        /// ImportCategory with both existing and newly created records. ImportProductsAndInventory
        /// reads them later to set a product's brand, supplier and default category ids.
        /// </summary>
        Dictionary<int, Category> existManufacturerLookup = new Dictionary<int, Category>();
        Dictionary<int, Category> existSupplierLookup = new Dictionary<int, Category>();
        Dictionary<int, Category> exisCategoryLookup = new Dictionary<int, Category>();

        /// <summary>
        /// Three views of the same attribute data: group source id to Attribut, value source id
        /// (id_attribute) to AttributValue, and value source id to the Attribut that owns it. The
        /// product step needs both value maps to call AttributSet with the group id and the value
        /// id.
        /// </summary>
        Dictionary<int, Oblelor.Attribut> attribLookupByRefId = new Dictionary<int, Attribut>();
        Dictionary<int, Oblelor.AttributValue> attribValueLookupByRefId = new Dictionary<int, AttributValue>();
        Dictionary<int, Oblelor.Attribut> attribValueLookupToAttribByRefId = new Dictionary<int, Attribut>();
        
        /// <summary>
        /// Prefix of the source tables, put into the per-row queries; the main select statements
        /// write ps_ literally, so both places need changing together.
        /// </summary>
        public const string TablePrefix = "ps_";

        public ApiPrestaShopImportProducts()
       : base(true)
        {

        }

        public override string HandlerPath
        {
            get
            {
                return "api/prestashop/import/products";
            }
        }

        /// <summary>
        /// The body must be a JSON ImportOptions object. An empty body or the literal null
        /// deserializes to null and is rejected below, while malformed JSON throws from JsonConvert
        /// before any import starts.
        /// </summary>
        public override object _ProcessRequest(HttpContext context)
        {
            ImportOptions options = null;

            using (var reader = new StreamReader(context.Request.InputStream))
            {
                var line = reader.ReadToEnd();
                options = JsonConvert.DeserializeObject<ImportOptions>(line);
            }

            if (options == null)
                throw new Exception("options not defined");


            // Suppliers, categories, brands and attributes are loaded before products because
            // ImportProductsAndInventory only looks ids up in the dictionaries these calls fill; a
            // source id missing from them just leaves that product field unset.
            ImportSuppliers();
            ImportCategory();
            ImportManufacturer();
            ImportAttribs();


            ImportProductsAndInventory(options);

            // Every message added during the import, including per-category errors and image
            // warnings, is returned to the caller and then cleared.
            List<WebSite.UserMessage> msgs = UserMessage.GetMessages();
            UserMessage.ClearMessage();
            return msgs;
        }

        private void ImportAttribs()
        {

            // Chargement des options en cache

            foreach (var a in Db.Attributs.Find())
            {
                // ImportRef 0 marks an attribute that did not come from the source, so it stays
                // out of every lookup.
                if (a.ImportRef == 0)
                    continue;


                attribLookupByRefId[a.ImportRef] = a;

                if (a.Values == null)
                    continue;

                // Each value is indexed under its own source id in both value maps, which is what
                // lets the loop below skip source rows already imported.
                foreach (var av in a.Values)
                {
                    if (av.ImportRef == 0)
                        continue;

                    attribValueLookupByRefId[av.ImportRef] = av;
                    attribValueLookupToAttribByRefId[av.ImportRef] = a;
                }

            }


            // Rows come grouped by attribute group. The first unknown value of a group triggers
            // the import of the whole group with every named value. Since those values land in
            // attribValueLookupByRefId, the group's remaining rows are skipped at the ContainsKey
            // check. The inner queries call GetConnection again because the outer reader keeps its
            // connection busy until it is closed.
            using (var cmd = new MySqlCommand("select * from ps_attribute order by id_attribute_group, position", MySqlHelper.GetConnection()))
            {

                using (var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        int refIdAttrValue = Sql.DbNullToInt(reader["id_attribute"]);

                        if (attribValueLookupByRefId.ContainsKey(refIdAttrValue))
                            continue;

                        int refIdAttrGroup = Sql.DbNullToInt(reader["id_attribute_group"]);

                        Attribut at = null;
                        // When the group already exists locally, nothing is done for this row;
                        // only groups met for the first time get their values created.
                        if (!attribLookupByRefId.TryGetValue(refIdAttrGroup, out at))
                        {
                            at = new Attribut(Db);
                            at.IsMatrix = true;
                            at.AddToDescription = true;
                            at.FilterProductPage = true;
                            at.FilterLeftMenu = false;
                            at.ImportRef = refIdAttrGroup;

                            // On cherche les langues

                            using (var cmd2 = new MySqlCommand($"select id_lang, public_name from {TablePrefix}attribute_group_lang where id_attribute_group = {refIdAttrGroup}", MySqlHelper.GetConnection()))
                            using (var reader2 = cmd2.ExecuteReader(CommandBehavior.CloseConnection))
                            {
                                // Only rows whose language maps to en or fr are used; any other
                                // result, including null, matches neither branch.
                                while (reader2.Read())
                                {
                                    var val = Sql.DbNullToString(reader2["public_name"]);
                                    if (string.IsNullOrWhiteSpace(val))
                                        continue;

                                    var lang = PrestaShopUtil.GetLang(reader2["id_lang"]);
                                    // The English name is kept only when it differs from the
                                    // French name read so far, so the result depends on row order.
                                    // If both rows carry the same name, French first leaves NameEn
                                    // unset, while English first sets NameEn to it as well.
                                    if (lang == "en")
                                    {
                                        if (val != at.NameFr)
                                            at.NameEn = val;
                                    }
                                    else if (lang == "fr")
                                    {
                                        at.NameFr = val;
                                    }

                                }
                            }

                            if (at.Values == null)
                                at.Values = new List<AttributValue>();

                            // On cherche les langues

                            using (var cmd2 = new MySqlCommand($@"SELECT {TablePrefix}attribute.id_attribute, id_lang, name 
    FROM {TablePrefix}attribute_lang
    inner join {TablePrefix}attribute on {TablePrefix}attribute.id_attribute = {TablePrefix}attribute_lang.id_attribute
    where id_attribute_group = {refIdAttrGroup}", MySqlHelper.GetConnection()))
                            using (var reader2 = cmd2.ExecuteReader(CommandBehavior.CloseConnection))
                            {
                                // Each source value may come with one row per language. The first
                                // row creates the AttributValue and attaches it to the group;
                                // later rows only fill its titles.
                                while (reader2.Read())
                                {
                                    string val = Sql.DbNullToString(reader2["name"]);
                                    if (string.IsNullOrWhiteSpace(val))
                                        continue;

                                    string lang = PrestaShopUtil.GetLang(reader2["id_lang"]);
                                    if (lang == null)
                                        continue;

                                    var refId = Sql.DbNullToInt(reader2["id_attribute"]);
                                    AttributValue av = null;
                                    if (!attribValueLookupByRefId.TryGetValue(refId, out av))
                                    {
                                        av = new AttributValue();
                                        av.ImportRef = refId;
                                        attribValueLookupByRefId[refId] = av; // on ajoute à la liste pour pas faire un doublon
                                        attribValueLookupToAttribByRefId[refId] = at; // on ajoute à la liste pour pas faire un doublon
                                        at.Values.Add(av);
                                    }

                                    // Same rule as for the group name: TitleEn is only set when it
                                    // differs from a French title already read.
                                    if (lang == "en")
                                    {
                                        if (val != av.TitleFr)
                                            av.TitleEn = val;
                                    }
                                    else if (lang == "fr")
                                    {
                                        av.TitleFr = val;
                                    }

                                }

                                // The group is saved once, after all its values are attached; the
                                // product step later reads at.Id and av.Id from these same
                                // objects.
                                at.Save();
                            }

                        }


                    }
                }




            }
        }


        /// <summary>
        /// Creates a Supplier category for each source supplier whose id is not yet the Ref of a
        /// local supplier; existing ones are left untouched.
        /// </summary>
        private void ImportSuppliers()
        {

            // Chargement des suppliers en cache
            foreach (var cat in Db.Categories.FindByType(CategoryType.Supplier))
            {
                // Only a Ref that parses as a positive integer is cached. "12" becomes key 12,
                // while an empty, non-numeric or zero Ref is ignored, so such a category is never
                // matched to a source supplier.
                int refId = 0;
                if (int.TryParse(cat.Ref, out refId))
                {
                    if (refId > 0)
                    {
                        existSupplierLookup[refId] = cat;
                    }
                }
            }


            using (var cmd = new MySqlCommand("select * from ps_supplier ", MySqlHelper.GetConnection()))
            {

                using (var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        int refId = Sql.DbNullToInt(reader["id_supplier"]);

                        Category c = null;
                        if (!existSupplierLookup.TryGetValue(refId, out c))
                        {
                            c = new Category()
                            {
                                Type = CategoryType.Supplier,
                            };

                            // The instance goes into the lookup before it is saved, and the
                            // product step reads its Id from that same instance.
                            existSupplierLookup[refId] = c;


                            c.TitleFr = Sql.DbNullToString(reader["name"]);
                            c.Ref = refId.ToString();

                            // An active source supplier leaves Active at the value a new Category
                            // starts with; only inactive ones are switched off.
                            if (!Sql.DbNullToBool(reader["active"]))
                                c.Active = false;


                            c.Save();
                        }

                    }
                }




            }
        }


        /// <summary>
        /// Same pattern as ImportSuppliers, applied to brands, with descriptions and SEO text also
        /// read from the per-language table.
        /// </summary>
        private void ImportManufacturer()
        {

            // Chargement des manufacturers en cache
            foreach (var cat in Db.Categories.FindByType(CategoryType.Brand))
            {
                int refId = 0;
                if (int.TryParse(cat.Ref, out refId))
                {
                    if (refId > 0)
                    {
                        existManufacturerLookup[refId] = cat;
                    }
                }
            }


            using (var cmd = new MySqlCommand("select * from ps_manufacturer ", MySqlHelper.GetConnection()))
            {

                using (var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        int refId = Sql.DbNullToInt(reader["id_manufacturer"]);

                        Category c = null;
                        if (!existManufacturerLookup.TryGetValue(refId, out c))
                        {
                            c = new Category()
                            {
                                Type = CategoryType.Brand,
                            };

                            existManufacturerLookup[refId] = c;


                            c.TitleFr = Sql.DbNullToString(reader["name"]);
                            c.Ref = refId.ToString();

                            if (!Sql.DbNullToBool(reader["active"]))
                                c.Active = false;

                            using (var cmd2 = new MySqlCommand($"SELECT id_lang, description, meta_title, meta_description FROM {TablePrefix}manufacturer_lang  where id_manufacturer = {refId}", MySqlHelper.GetConnection()))
                            using (var reader2 = cmd2.ExecuteReader(CommandBehavior.CloseConnection))
                            {
                                while (reader2.Read())
                                {
                                    var lang = PrestaShopUtil.GetLang(reader2["id_lang"]);
                                    if (lang != null)
                                    {
                                        // English goes to DescriptionEn, and any other language
                                        // the helper maps goes to DescriptionFr; a null language
                                        // skips the row entirely.
                                        if (lang == "en")
                                            c.DescriptionEn = Sql.DbNullToString(reader2["description"]);
                                        else
                                            c.DescriptionFr = Sql.DbNullToString(reader2["description"]);


                                        // SeoTitle and SeoDescription are keyed by the language
                                        // code, and the result of Set is assigned back; blank meta
                                        // values leave the existing entry alone.
                                        string title = Sql.DbNullToString(reader2["meta_title"]);
                                        if (!string.IsNullOrWhiteSpace(title))
                                            c.SeoTitle = c.SeoTitle.Set(lang, title);


                                        string desc = Sql.DbNullToString(reader2["meta_description"]);
                                        if (!string.IsNullOrWhiteSpace(desc))
                                            c.SeoDescription = c.SeoDescription.Set(lang, desc);
                                    }
                                }
                                // Saved after the loop, so a brand without any language row is
                                // still created, with only its name.
                                c.Save();
                            }
                        }

                    }
                }




            }
        }

        /// <summary>
        /// Builds the category tree from the source. Rows are ordered by level_depth so that a
        /// parent is normally cached before its children. A row whose parent is unknown is reported
        /// and skipped, and since it never enters the cache, each of its descendants is reported
        /// and skipped too.
        /// </summary>
        private void ImportCategory()
        {

            // Chargement des categories en cache
            foreach (var cat in Db.Categories.FindByType(CategoryType.Categorie))
            {
                int refId = 0;
                if (int.TryParse(cat.Ref, out refId))
                {
                    if (refId > 0)
                    {
                        exisCategoryLookup[refId] = cat;
                    }
                }
            }



            using (var cmd = new MySqlCommand("select * from ps_category order by level_depth", MySqlHelper.GetConnection()))
            {

                using (var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        int refId = Sql.DbNullToInt(reader["id_category"]);

                        int idParent = Sql.DbNullToInt(reader["id_parent"]);
                        // An id_parent of 0 means a top-level source category, which is attached
                        // to the local root below.
                        if (idParent != 0 && !exisCategoryLookup.ContainsKey(idParent))
                        {
                            UserMessage.AddMessage(MsgCategory.Error, $"Category parent #{idParent} non trouvé pour {refId}");
                            continue;
                        }

                        Category c = null;
                        if (!exisCategoryLookup.TryGetValue(refId, out c))
                        {
                            c = new Category()
                            {
                                Type = CategoryType.Categorie,
                                Active = true
                            };
                            exisCategoryLookup[refId] = c;

                            c.Ref = refId.ToString();

                            // The source position is stored unchanged in Delay.
                            c.Delay = Sql.DbNullToInt(reader["position"]);
                            // The parent can be an existing local category or one created earlier
                            // in this loop; the indexer cannot throw because the check above
                            // already required the key.
                            if (idParent != 0)
                                c.IdParent = exisCategoryLookup[idParent].Id;
                            else
                                c.IdParent = Oblelor.Database.DatabaseCategory.IdRoot; // Racine

                            c.DateAdded = Sql.DbNullToDateTime(reader["date_add"]);

                            // Only an active value of 1 keeps the category active; 0 or any other
                            // value turns it off.
                            var active = Sql.DbNullToInt(reader["active"]);
                            if (active != 1)
                                c.Active = false;

                            using (var cmd2 = new MySqlCommand($@"SELECT id_lang, {TablePrefix}category_lang.name, description, meta_title, meta_description FROM {TablePrefix}category_lang 
                     where id_category = {refId}", MySqlHelper.GetConnection()))
                            using (var reader2 = cmd2.ExecuteReader(CommandBehavior.CloseConnection))
                            {
                                while (reader2.Read())
                                {
                                    var lang = PrestaShopUtil.GetLang(reader2["id_lang"]);
                                    // Unlike the brand import, every non-English row, including
                                    // one whose language maps to null, is treated as French. lang
                                    // is forced to fr so the SEO entries below use that key too,
                                    // and several such rows overwrite each other, so the last one
                                    // wins.
                                    if (lang == "en")
                                    {
                                        c.TitleEn = Sql.DbNullToString(reader2["name"]);
                                        c.DescriptionEn = Sql.DbNullToString(reader2["description"]);

                                    }
                                    else
                                    {
                                        lang = "fr";
                                        c.TitleFr = Sql.DbNullToString(reader2["name"]);
                                        c.DescriptionFr = Sql.DbNullToString(reader2["description"]);
                                    }


                                    string title = Sql.DbNullToString(reader2["meta_title"]);
                                    if (!string.IsNullOrWhiteSpace(title))
                                        c.SeoTitle = c.SeoTitle.Set(lang, title);


                                    string desc = Sql.DbNullToString(reader2["meta_description"]);
                                    if (!string.IsNullOrWhiteSpace(desc))
                                        c.SeoDescription = c.SeoDescription.Set(lang, desc);
                                }

                                c.Save();
                            }
                        }

                    }
                }




            }
        }
        /// <summary>
        /// Turns each source stock row into a local product and collects stock quantities for one
        /// inventory transaction at the end. A product with combinations yields one local product
        /// per combination, coded "idProduct-idCombination"; a product without combinations yields
        /// one coded "idProduct-0". Supplier, brand and default category come from the dictionaries
        /// filled earlier.
        /// </summary>
        private void ImportProductsAndInventory(ImportOptions options)
        {


            int count = 0;
            ProductLookup lookup = new ProductLookup(new DatabaseProduct(Db.Products, Settings));
            // Maps a local product id to the source physical quantity, written only when that
            // quantity differs from the local stock.
            Dictionary<int, decimal> inventory = new Dictionary<int, decimal>();
            // An exception anywhere in the loop stops the remaining rows and is reported as one
            // error message. Products already saved stay saved, and their inventory is still
            // posted below.
            try
            {
                // Sorting by id_product_attribute descending puts each product's combination rows
                // first and its base row (id 0) last. The left join can return several rows for
                // one combination, one per attribute value.
                using (MySqlCommand cmd = new MySqlCommand("" +
                    "select ps_product.id_product, ps_stock_available.id_product_attribute,  id_attribute, id_supplier,id_manufacturer,id_category_default,ean13,isbn,upc,price,wholesale_price,\r\n" +
                    "reference,supplier_reference, id_shop, physical_quantity\r\n" +
                    "from ps_stock_available \r\n" +
                    "inner join ps_product on ps_product.id_product = ps_stock_available.id_product \r\n" +
                    "left join ps_product_attribute_combination on ps_product_attribute_combination.id_product_attribute = ps_stock_available.id_product_attribute\r\n" +
                    "order by ps_product.id_product, id_product_attribute desc", MySqlHelper.GetConnection()))
                {

                    using (MySqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        int lastProductId = 0;
                        while (reader.Read())
                        {
                            int idProduct = Sql.DbNullToInt(reader["id_product"]);
                            int idProductAttribute = Sql.DbNullToInt(reader["id_product_attribute"]);

                            // Example: product 7 with combinations 15 and 14 gives rows 7-15, 7-14
                            // and 7-0, and the last is skipped because lastProductId is already 7.
                            // Product 8 without combinations gives only 8-0, which is imported.
                            // Rows of the same combination produce the same code, so each one adds
                            // its attribute to the product found for that code.
                            if (idProductAttribute == 0 && idProduct == lastProductId)
                                continue;


                            string code = $"{idProduct}-{idProductAttribute}";

                            // A product found for this code is updated in place: every field below
                            // is overwritten and the product is saved again.
                            Product p = lookup.GetByRef(code);
                            if (p == null)
                            {
                                p = new Product(true);
                                p.CodeRef = code;
                                lookup.AddProduct(p);
                            }

                            // Suppliers
                            int refIdSupplier = Sql.DbNullToInt(reader["id_supplier"]);
                            // A source id of 0 means none, and an id missing from the lookup is
                            // ignored without a message.
                            if (refIdSupplier != 0)
                            {
                                Category c;
                                if (existSupplierLookup.TryGetValue(refIdSupplier, out c) && c != null)
                                    p.IdCategorySuppliers.Add(c.Id);

                            }


                            // Manufacturer
                            int refIdManufacturer = Sql.DbNullToInt(reader["id_manufacturer"]);
                            if (refIdManufacturer != 0)
                            {
                                Category c;
                                if (existManufacturerLookup.TryGetValue(refIdManufacturer, out c) && c != null)
                                {
                                    p.IdCategoryBrand = c.Id;
                                }
                            }


                            // Category default
                            int refIdCategory = Sql.DbNullToInt(reader["id_category_default"]);
                            if (refIdCategory != 0)
                            {
                                Category c;
                                if (exisCategoryLookup.TryGetValue(refIdCategory, out c) && c != null)
                                {
                                    p.IdCategoryDefault = c.Id;
                                }
                            }


                            // barcodes

                            p.BarcodeAdd(Sql.DbNullToString(reader["ean13"]));
                            p.BarcodeAdd(Sql.DbNullToString(reader["isbn"]));
                            p.BarcodeAdd(Sql.DbNullToString(reader["upc"]));


                            // Prices are copied as read: price goes to Price here and
                            // wholesale_price to CostMaterial further down.
                            p.Price = Sql.DbNullToDecimal(reader["price"]);

                            // By Lang

                            using (MySqlCommand cmdPsLang = new MySqlCommand($"SELECT id_lang, {TablePrefix}product_lang.name, description, meta_title, meta_description FROM {TablePrefix}product_lang  where id_product = {idProduct}", MySqlHelper.GetConnection()))
                            using (MySqlDataReader readerPsLang = cmdPsLang.ExecuteReader())
                            {
                                // Names and descriptions are read per product, not per
                                // combination, so every combination of one product gets the same
                                // title and description. This reader is opened without
                                // CloseConnection, hence the explicit close of its connection
                                // after the loop.
                                while (readerPsLang.Read())
                                {
                                    string lang = PrestaShopUtil.GetLang(readerPsLang["id_lang"]);
                                    if (!string.IsNullOrWhiteSpace(lang) && Translation.IsLangSupport(lang))
                                    {
                                        if (Translation.IsEnglish(lang))
                                        {
                                            p.TitleEn = Sql.DbNullToString(readerPsLang["name"]);
                                            p.DescriptionEn = Sql.DbNullToString(readerPsLang["description"]);
                                        }
                                        else
                                        {
                                            p.TitleFr = Sql.DbNullToString(readerPsLang["name"]);
                                            p.DescriptionFr = Sql.DbNullToString(readerPsLang["description"]);
                                        }


                                        string title = Sql.DbNullToString(readerPsLang["meta_title"]);
                                        if (!string.IsNullOrWhiteSpace(title))
                                            p.SeoTitle = p.SeoTitle.Set(lang, title);


                                        string desc = Sql.DbNullToString(readerPsLang["meta_description"]);
                                        if (!string.IsNullOrWhiteSpace(desc))
                                            p.SeoDescription = p.SeoDescription.Set(lang, desc);

                                    }

                                }

                                readerPsLang.Close();
                                cmdPsLang.Connection.Close();

                            }

                            p.CostMaterial = Sql.DbNullToDecimal(reader["wholesale_price"]);

                            p.Code = Sql.DbNullToString(reader["reference"]);
                            p.CodeSupplier = Sql.DbNullToString(reader["supplier_reference"]);



                            // IMAGES


                            string psSql = $"SELECT id_image FROM {TablePrefix}image where id_product = {idProduct}";
                            // Base rows take the product's images; combination rows take only the
                            // images linked to that combination.
                            if (idProductAttribute == 0)
                            {
                                psSql = $"SELECT id_image FROM {TablePrefix}image where id_product = {idProduct}";

                            }
                            else
                            {
                                psSql = $"SELECT id_image FROM {TablePrefix}product_attribute_image where id_product_attribute = {idProductAttribute}";
                            }

                            using (var cmdPic = new MySqlCommand(psSql, MySqlHelper.GetConnection()))
                            using (var reader2 = cmdPic.ExecuteReader())
                            {
                                while (reader2.Read())
                                {

                                    int idImage = Sql.DbNullToInt(reader2["id_image"]);

                                    // UrlImages must be set once any image row exists, because a
                                    // null value throws here and the outer catch ends the import.
                                    // Example: image id 123 gives UrlImages, with trailing slashes
                                    // trimmed, followed by /img/p/1/2/3/123.jpg, one folder per
                                    // digit.
                                    string url = options.UrlImages.TrimEnd("/".ToCharArray()) + "/img/p/";
                                    string ids = idImage.ToString();

                                    url += String.Join("/", ids.ToCharArray()) + "/" + ids + ".jpg";

                                    // A failed download only adds a warning naming the product and
                                    // the URL; the product is still saved without that image.
                                    try
                                    {
                                        ImportProductHelper.AddImageToProduct(p, url);
                                    }
                                    catch (Exception)
                                    {
                                        UserMessage.AddMessage(MsgCategory.Warning, $"erreur de téléchargement de l'image", p.Title, url);
                                    }

                                }

                                reader2.Close();
                                cmdPic.Connection.Close();

                                // atribs
                                var idAttributValue = Sql.DbNullToInt(reader["id_attribute"]);
                                // Only combination rows set an attribute, and only when
                                // ImportAttribs imported the source value id; base rows have a
                                // null id_attribute, which is read as 0.
                                Attribut at = null;
                                AttributValue av = null;
                                if (idProductAttribute != 0 && attribValueLookupToAttribByRefId.TryGetValue(idAttributValue, out at) && attribValueLookupByRefId.TryGetValue(idAttributValue, out av))
                                {
                                    p.AttributSet(at.Id, av.Id);
                                }
                            }



                            // Si pas d'erreur, on enregistre

                            p.Save(null);
                            // count counts saved rows, so a combination read from several rows is
                            // counted more than once in the success message.
                            count++;

                            // Updated only after a successful save; it is what makes the base row
                            // that follows a product's combinations get skipped.
                            lastProductId = idProduct;

                            // A zero quantity is never recorded, so an empty source stock leaves
                            // the local stock as it is, and a later row for the same product
                            // overwrites an earlier quantity. Example: a source quantity of 5 with
                            // a local InStock of 3 records 5.
                            var qty = Sql.DbNullToDecimal(reader["physical_quantity"]);
                            if (qty != decimal.Zero && p.InStock != qty)
                            {

                                inventory[p.Id] = qty;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UserMessage.AddMessage(MsgCategory.Error, ex.Message);

            }
            UserMessage.AddMessage(MsgCategory.Success, $"Produits importés: {count}");


            // Inventorry
            if (inventory.Count > 0)
            {
                // All differing quantities go into a single Inventory transaction for
                // Settings.IdStore, each line carrying the negated source quantity; when there are
                // no differences, nothing is saved.
                var trans = new Transaction();
                trans.Type = TransactionType.Inventory;
                trans.Notes = "PrestaShop";
                trans.IdStore = Settings.IdStore;

                foreach (var kvp in inventory)
                {
                    trans.AddLine(Product.Cache(kvp.Key), -kvp.Value);
                }

                trans.Save();
            }
        }

        /// <summary>
        /// Request body of the import; UrlImages is the shop's base address, to which the image
        /// paths are appended.
        /// </summary>
        public class ImportOptions
        {
            public string UrlImages;
            public int[] StoresToImport;
        }
    }
}
