/*
 * Admin page that reads products and customers from a WordPress/WooCommerce MySQL database on
 * localhost and writes them into the local database. The product import first fills in-memory
 * caches of existing categories by reference, products by reference id and attributes by French
 * name. It then reads the published products one by one, with the English translation when
 * translation tables exist, and their attachment images, postmeta and taxonomy terms. A product is
 * saved unless it has published variations; in that case only variations not seen before are
 * cloned from it and saved. Categories, attributes and attribute values are created on demand,
 * with top-level categories placed under an import root category. The customer import matches
 * WordPress users to existing customers by email, ignoring case, fills names and billing fields
 * from user metadata and saves each customer.
 */
using Oblelor;
using Oblelor.Admin.Import;
using Oblelor.Controllers;
using Oblelor.Import;
using MySql.Data.MySqlClient;
using Pos;
using Pos.Shared;
using static Pos.Shared.Images;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using WebSite;

namespace WebSite.Admin.onetime
{
    public partial class ImportWooCommerce : AdminPage
    {
        /// <summary>
        /// Built in the constructor from _db; field initializers run before the constructor body,
        /// so _db is already set when it is passed in.
        /// </summary>
        private readonly ImportHelper _importHelper;

        public ImportWooCommerce()
        {
            _importHelper = new ImportHelper(_db);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                if (string.IsNullOrWhiteSpace(txtDebPassword.Text))
                {
                    txtDebPassword.Text = "<db-password>";
                }
            }
        }


        /// <summary>
        /// Removes every character other than ASCII letters, digits and underscore, since the
        /// prefix is pasted into every SQL statement; an empty box falls back to wp_. For example
        /// "my-site_" gives "mysite_".
        /// </summary>
        private string WordPressPrefix
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(txtWordPressPrefix.Text))
                    return Regex.Replace(txtWordPressPrefix.Text, "[^A-Za-z0-9_]", "");
                return "wp_";
            }
        }

        /// <summary>
        /// Always targets a MySQL server on localhost; the database, user and password come from
        /// the page's text boxes.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return $"Server=localhost;Database={txtDbName.Text};Uid={txtDbUsername.Text};Pwd={txtDebPassword.Text};CharSet=utf8";
            }
        }

        /// <summary>
        /// Returns an opened connection that the caller owns and must dispose; nested queries below
        /// each open a separate connection while an outer reader is still open on another.
        /// </summary>
        MySqlConnection GetConnectionOpen()
        {
            var c = new MySqlConnection(ConnectionString);
            c.Open();
            return c;
        }

        /// <summary>
        /// Reports the row count of the posts table, or the exception message if the connection or
        /// the query fails.
        /// </summary>
        protected void cmdTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                using (var c = GetConnectionOpen())
                {
                    using (var cmd = new MySqlCommand($"select count(*) from {WordPressPrefix}posts", c))
                    {
                        UserMessage.AddMessage(MsgCategory.S, $"Il y a {cmd.ExecuteScalar()} entré dans la table {WordPressPrefix}posts", null);
                    }
                }
            }
            catch (Exception ex)
            {
                UserMessage.AddMessage(MsgCategory.E, ex.Message, null);
            }

        }

        IDatabase _db = GlobalDb.DefaultNotNull;
        /// <summary>
        /// Caches filled at the start of a product import and kept for the page instance: refLookup
        /// maps a WordPress post id to an existing product, _categoryCacheIdRef maps a term id to a
        /// local category id, and _attributesCache maps an attribute's French name,
        /// case-insensitive, to the attribute.
        /// </summary>
        Dictionary<long, Product> refLookup = new Dictionary<long, Product>();
        private Dictionary<long, int> _categoryCacheIdRef = new Dictionary<long, int>();
        Dictionary<string, Attribut> _attributesCache = new Dictionary<string, Attribut>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Zero means the import root category has not been looked up yet; GetRootCategoryImport
        /// fills it once.
        /// </summary>
        private int _IdCatgoryRootImporting = 0;

        private void Log(string text)
        {
            LogFile.Log("woocommerce", text);
        }
        /// <summary>
        /// Runs in order: fill the three caches, detect the translation table, then stream the
        /// published products and import each one fully before reading the next.
        /// </summary>
        protected void cmdImportProduct_Click(object sender, EventArgs e)
        {


            foreach (var cat in Db.Categories.Find())
            {
                // Only categories with a Ref are cached; the Ref is read as the WordPress term id,
                // so categories imported earlier are found again on a later run instead of being
                // created twice.
                if (cat.Ref != null)
                {
                    _categoryCacheIdRef[Util.StrToInt64(cat.Ref)] = cat.Id;
                }
            }
            this.Log("Catégorie en cache: " + _categoryCacheIdRef.Count);
            // Products with IdReference 0 did not come from an import and are left out, so they
            // are never matched or overwritten.
            foreach (var p in Product.FindAll(false).Where(p => p.IdReference != 0))
            {
                refLookup[p.IdReference] = p;
            }
            this.Log("Produits en cache: " + refLookup.Count);

            foreach (var a in Oblelor.GlobalDb.DefaultNotNull.Attributs.Find())
            {
                // Tracks the highest display order so new attributes go after all existing ones;
                // the increment after the loop makes the first new one one past the maximum, e.g.
                // a maximum of 7 gives 8.
                _attribDisplayOrder = Math.Max(_attribDisplayOrder, a.DisplayOrder);
                // Attributes with no French name are keyed by their id so they still take a cache
                // slot.
                _attributesCache[a.NameFr ?? a.Id.ToString()] = a;
            }
            this.Log("Attrib en cache: " + _attributesCache.Count);

            _attribDisplayOrder++;

            bool isPolyLang = false;

            // If a query against the translations table succeeds, translation handling is turned
            // on; any failure, such as a missing table, leaves it off and is ignored.
            try
            {
                using (var c = GetConnectionOpen())
                {
                    using (var cmd = new MySqlCommand($"SELECT 1 FROM {WordPressPrefix}icl_translations LIMIT 1;", c))
                    {
                        cmd.ExecuteNonQuery();
                        isPolyLang = true;
                    }
                }

            }
            catch (Exception ex) { }

            this.Log("Traduction: " + isPolyLang);

            using (var c = GetConnectionOpen())
            {
                // With translations, the join keeps only French rows and brings in trid, which the
                // English query below uses to find the matching translated row.
                string polyLangJoin = null;
                if (isPolyLang)
                {
                    polyLangJoin = $"inner join {WordPressPrefix}icl_translations on {WordPressPrefix}icl_translations.element_id = {WordPressPrefix}posts.id and element_type = 'post_product' and language_code = 'fr'";
                }
                using (var cmd = new MySqlCommand(
                    $"SELECT id, post_date, post_title, post_content, post_excerpt, guid " +
                    (isPolyLang ? ", trid" : "") +
                    $" \r\nfrom {WordPressPrefix}posts\r\n" +
                    polyLangJoin + "\r\n" +
                    $"where {WordPressPrefix}posts.post_type = 'product' and post_Status = 'publish'"
                    , c))
                {
                    // The reader stays open for the whole import, since each row is fully
                    // processed before the next Read.
                    cmd.CommandTimeout = 1000000;
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var idRef = dr["id"].DbNullToInt();
                            // An existing product with this post id is updated in place; otherwise
                            // a new one is created and tagged with the id so a later run finds it.
                            if (!refLookup.TryGetValue(idRef, out Product p))
                            {
                                p = new Product(true);
                                p.IdReference = idRef;
                                this.Log("Nouveau produit avec ref# " + idRef);
                            }

                            p.TitleFr = dr["post_title"].DbNullToString();

                            p.DescriptionFr = GetProductDescription(dr);
                            p.DateCreated = dr["post_date"].DbNullToDateTime();

                            this.Log($"#{idRef} Produit: {p.TitleFr}");

                            if (isPolyLang)
                            {
                                // A trid of 0 means no translation group, so the English fields
                                // are left as they are.
                                var trid = dr["trid"].DbNullToInt();
                                if (trid != 0)
                                {
                                    // A separate connection is needed here because the outer
                                    // reader is still open on c.
                                    using (var cEn = GetConnectionOpen())
                                    {
                                        using (var cmdEn = new MySqlCommand($@"SELECT post_title, post_content, post_excerpt from {WordPressPrefix}posts
inner join {WordPressPrefix}icl_translations on {WordPressPrefix}icl_translations.element_id = {WordPressPrefix}posts.id and element_type = 'post_product' and language_code = 'en' and trid = {trid}
where {WordPressPrefix}posts.post_type = 'product' and post_Status = 'publish'", cEn))
                                        {
                                            using (var drEn = cmdEn.ExecuteReader())
                                            {
                                                // Only the first English row is used if several
                                                // match.
                                                if (drEn.Read())
                                                {
                                                    p.TitleEn = drEn["post_title"].DbNullToString();
                                                    p.DescriptionEn = GetProductDescription(drEn);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            var images = GetImages(idRef);
                            this.Log("  Images: " + string.Join(", ", images.Select(s => s.Path)));
                            // Images are uploaded again only when their count differs from the
                            // product's pictures, and then replace them; with equal counts, existing
                            // picture ids are paired by position, which assumes the same order as
                            // the attachment query.
                            if (images.Count != p.Pictures.Count)
                            {
                                this.Log("  Téléchargé les images:" + images.Count);
                                // PictureId is reset along with the list so it does not point at a
                                // removed picture; a _thumbnail_id in the metadata sets it again
                                // later.
                                p.Pictures.Clear();
                                p.PictureId = 0;
                                foreach (var i in images)
                                {
                                    // Images that are missing on disk or fail to upload are
                                    // skipped, so the product can end up with fewer pictures than
                                    // attachments; on the next run the counts differ and all
                                    // images are uploaded again.
                                    if ( UploadImageToOblelor(i))
                                    {
                                        p.AddPicture(i.IdOblelor);
                                    }
                                }
                            }
                            else
                            {
                                for (int j = 0; j < images.Count; j++)
                                {
                                    images[j].IdOblelor = p.Pictures[j];
                                }
                            }

                            // Maps each attachment post id to its local picture id so that
                            // _thumbnail_id and variation metadata reuse these uploads; failed
                            // uploads map to 0, which AssignMetaData ignores.
                            var imagesIdToRef = new Dictionary<long, int>();
                            foreach (var img in images)
                            {
                                imagesIdToRef[img.IdRef] = img.IdOblelor;
                            }


                            using (var cProduct = GetConnectionOpen())
                            {
                                using (var cmdPro = new MySqlCommand($"select * from {WordPressPrefix}postmeta where post_id = {idRef}", cProduct))
                                {
                                    using (var dPro = cmdPro.ExecuteReader())
                                    {
                                        while (dPro.Read())
                                        {
                                            // Each postmeta row is applied on its own; for simple
                                            // fields, a later row with the same key overwrites an
                                            // earlier one.
                                            AssignMetaData(p, dPro, imagesIdToRef);
                                        }
                                    }
                                }
                            }

                            using (var cProduct = GetConnectionOpen())
                            {
                                using (var cmdTaxo = new MySqlCommand($@"SELECT {WordPressPrefix}terms.term_id, name, taxonomy, parent FROM {WordPressPrefix}term_relationships 
INNER JOIN {WordPressPrefix}term_taxonomy ON {WordPressPrefix}term_taxonomy.term_taxonomy_id = {WordPressPrefix}term_relationships.term_taxonomy_id
INNER JOIN {WordPressPrefix}terms ON {WordPressPrefix}terms.term_id = {WordPressPrefix}term_taxonomy.term_id
where object_id = {idRef}", cProduct))
                                {
                                    using (var dPro = cmdTaxo.ExecuteReader())
                                    {
                                        while (dPro.Read())
                                        {
                                            string name = (string)dPro["name"];
                                            string taxonomy = (string)dPro["taxonomy"];
                                            // Only product_cat terms become categories and pa_
                                            // terms become attributes; other taxonomies are
                                            // ignored.
                                            if (taxonomy == "product_cat")
                                            {

                                                // The category linked is the term itself; GetCategory
                                                // creates it under its parent's.
                                                var idCat = dPro["term_id"].DbNullToInt64();

                                                // GetCategory returns the local id, creating the
                                                // category and its ancestors the first time the term
                                                // is seen.
                                                var productController = new ProductController(this.Db);
                                                productController.AddCategory(p, GetCategory(idCat));
                                            }
                                            else if (taxonomy.StartsWith("pa_"))
                                            {
                                                // The pa_ prefix is dropped so the name matches the
                                                // one taken from attribute_pa_ postmeta keys:
                                                // pa_color and attribute_pa_color both give color.
                                                // This path uses the page's own SetAttribut, not the
                                                // helper's.
                                                taxonomy = taxonomy.Substring(3);
                                                SetAttribut(p, GetAttribut(taxonomy), name);
                                            }
                                        }

                                    }
                                }
                            }
                            // When the product has published variations, ImportVariant handles
                            // saving and the parent itself is not saved here.
                            if (!ImportVariant(p, imagesIdToRef))
                            {
                                p.Save(null, null);
                            }
                        }
                    }
                }
            }
            this.Log("fini");
        }

        /// <summary>
        /// Returns the local picture id for an attachment post id, using the product's map first;
        /// otherwise it reads the attachment's guid and uploads it, returning 0 when that fails.
        /// </summary>
        private int ImageIdRefToOblelorId(long idRef, Dictionary<long, int> images)
        {
            if (images.ContainsKey(idRef))
            {
                return images[idRef];
            }
            var img = new ImageIdPath(idRef, Sql.DbNullToString(
                MySqlHelper.ExecuteScalar(this.ConnectionString,
                $"select guid from {WordPressPrefix}posts where id = {idRef}")));
            UploadImageToOblelor(img);
            return img.IdOblelor;
        }

        /// <summary>
        /// Nothing is downloaded: the path part of the guid URL is mapped with Server.MapPath, so
        /// the uploads must exist under the same path in this site's folder. For example, a guid
        /// whose path is /wp-content/uploads/a.jpg reads that file under the site root.
        /// </summary>
        private bool UploadImageToOblelor(ImageIdPath img)
        {
            if (string.IsNullOrWhiteSpace(img.Path))
            {
                return false;
            }
            try
            {
                this.Log("    Url:" + img.Path);
                var URI = new Uri(img.Path);

                var imagePath = URI.AbsolutePath;
                var filePath = Server.MapPath(imagePath);
                // A missing file returns false with only a log line; exceptions from a bad URL or
                // from the upload are shown to the user and also return false.
                if (System.IO.File.Exists(filePath))
                {
                    byte[] fileData = System.IO.File.ReadAllBytes(filePath);
                    img.IdOblelor = ImageUpload.UploadImage(fileData, true,
                        Pos.Shared.Images.Type.Reference, null);
                    this.Log("    img ajouté");
                    return true;
                }
                this.Log("  img non trouvé: " + imagePath);
            }
            catch (Exception ex)
            {
                UserMessage.AddMessage(MsgCategory.E, ex.Message,
                    "Error while downloading " + img.Path, null);
                this.Log("    * Error :" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Lists the attachment posts of the product with their id and guid; IdOblelor stays 0
        /// until an upload or the pairing in the import fills it.
        /// </summary>
        private List<ImageIdPath> GetImages(int idRef)
        {
            var images = new List<ImageIdPath>();
            using (var c = GetConnectionOpen())
            {
                using (var cmd = new MySqlCommand($"select id, guid from {WordPressPrefix}posts where (post_parent = {idRef} and  post_type = 'attachment')", c))
                {
                    using (var d = cmd.ExecuteReader())
                    {
                        while (d.Read())
                        {
                            images.Add(new ImageIdPath(d["id"].DbNullToInt(), d["guid"].DbNullToString()));
                        }
                        return images;
                    }
                }
            }

        }
        /// <summary>
        /// Links a WordPress attachment id and URL to the local picture id, where 0 means not
        /// uploaded.
        /// </summary>
        class ImageIdPath
        {
            public long IdRef;
            public string Path;
            public int IdOblelor;

            public ImageIdPath(long idRef, string path)
            {
                this.IdRef = idRef;
                this.Path = path;
            }
        }
        /// <summary>
        /// Returns true as soon as the product has at least one published variation, whether or not
        /// a new one was created. A variation not in refLookup is cloned from the parent with Id 0,
        /// so saving creates a new product, and its own postmeta is then applied over the copied
        /// values.
        /// </summary>
        private bool ImportVariant(Product p, Dictionary<long, int> images)
        {
            bool isVariant = false;
            using (var c = GetConnectionOpen())
            {
                using (var cmd = c.CreateCommand($"select id from {WordPressPrefix}posts where post_type = 'product_variation' and post_Status = 'publish' and post_parent = {p.IdReference}"))
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var idRefVariant = dr["id"].ToInt(0);
                            // Variations already in refLookup are only counted; their data is not
                            // read again.
                            if (!refLookup.TryGetValue(idRefVariant, out Product variant)){
                                this.Log($"New variante of {p} with ref# " + idRefVariant);
                                // The clone copies the parent as it stands at this point, after
                                // its title, descriptions, pictures, metadata and categories were
                                // set.
                                variant = Pos.Shared.Util.Clone(p);
                                variant.IdReference = idRefVariant;
                                variant.Id = 0;
                                using (var dPro = MySqlHelper.ExecuteReader(this.ConnectionString, $"select meta_key, meta_value from {WordPressPrefix}postmeta WHERE post_id = {idRefVariant}"))
                                {
                                    while (dPro.Read())
                                    {
                                        AssignMetaData(variant, dPro, images);
                                    }
                                    variant.Save(null, null);
                                }
                            }
                            isVariant = true;
                        }
                    }
                }
            }
            return isVariant;
        }

        /// <summary>
        /// Applies one postmeta row to the product. Empty or whitespace values are skipped for
        /// every key, so a blank field in WordPress never clears a value already on the product.
        /// </summary>
        private void AssignMetaData(Product p, IDataReader dr, Dictionary<long, int> imagesIdToRef)
        {
            string key = (string)dr["meta_key"];
            string value = dr["meta_value"].DbNullToString();
            if (string.IsNullOrWhiteSpace(value))
                return;
            switch (key)
            {
                case "_sku":
                    p.Code = value;
                    break;
                case "_stock":
                    // Stock is written only to the inventory of the default store.
                    p.GetInventoryForStore(Settings.IdStoreDefault).Qty = Util.StrToDecimal(value);
                    break;

                case "_sale_price":
                    if (!string.IsNullOrWhiteSpace(value))
                        p.PriceLiquidation = Util.StrToDecimal(value);
                    break;
                case "_regular_price":
                    if (!string.IsNullOrWhiteSpace(value))
                        p.Price = Util.StrToDecimal(value);
                    break;

                // The featured image is added to the pictures and made the main one; an error is
                // shown to the user and the rest of the row is still processed.
                case "_thumbnail_id":
                    var idRef = Util.StrToInt64(value);

                    //Get guid from post table:
                    try
                    {
                        var idOblelor = ImageIdRefToOblelorId(idRef, imagesIdToRef);

                        if (idOblelor != 0)
                        {
                            p.AddPicture(idOblelor);
                            p.SetPictureId(idOblelor);
                        }
                    }
                    catch (Exception ex)
                    {
                        UserMessage.AddMessage(MsgCategory.E, $"Failed to add image to {p} {ex.Message}", "_thumbnail_id: " + idRef);
                    }
                    break;
                case "_tax_class":
                    // Only the tps-seulement class is mapped, to tax code T; any other class
                    // leaves TaxCode unchanged.
                    if (value == "tps-seulement")
                        p.TaxCode = 'T';
                    break;
                case "_product_attributes":
                    // The serialized attribute list is parsed; attributes used for variations and
                    // empty values are skipped here, since variation values come from the
                    // attribute_pa_ keys of each variation.
                    var attribs = ProductAttribWooCommerce.MetaValueToAttrib(value);
                    if (attribs != null)
                    {
                        foreach (var attrib in attribs)
                        {
                            if (!attrib.IsVariation && !string.IsNullOrWhiteSpace(attrib.AttribValue))
                            {
                                _importHelper.SetAttribut(p, attrib.AttribName, attrib.AttribValue);
                            }
                        }
                    }
                    break;

            }

            // Per-variation attribute keys: attribute_pa_size with value large sets the attribute
            // size to large, creating the attribute if needed.
            if (key.StartsWith("attribute_pa_"))
            {
                var name = key.Substring("attribute_pa_".Length);
                _importHelper.SetAttribut(p, GetAttribut(name), value);
            }


        }

        /// <summary>
        /// The short excerpt is preferred over the full content whenever it is not empty.
        /// </summary>
        private string GetProductDescription(IDataReader dr)
        {
            var excerpt = dr["post_excerpt"].DbNullToString();
            return string.IsNullOrWhiteSpace(excerpt) ? dr["post_content"].DbNullToString() : excerpt;
        }

        /// <summary>
        /// Recursive: a term whose parent is not cached is saved only after its parent is created,
        /// so a chain of new terms is built from the top down, and the topmost one goes under the
        /// import root. The type is passed down to every ancestor, and each created category is
        /// cached by term id; term id 0 returns 0.
        /// </summary>
        private int GetCategory(long idRef, CategoryType type = CategoryType.Category)
        {
            if (idRef == 0)
            {
                return 0;
            }
            else if (_categoryCacheIdRef.TryGetValue(idRef, out int id))
            {
                return id;
            }
            else
            {
                using (var dr = MySqlHelper.ExecuteReader(ConnectionString,
                        $@"SELECT NAME, taxonomy, description, parent FROM {WordPressPrefix}terms
INNER JOIN {WordPressPrefix}term_taxonomy ON {WordPressPrefix}term_taxonomy.term_id = {WordPressPrefix}terms.term_id
 WHERE {WordPressPrefix}terms.term_id = {idRef}"))
                {
                    // A term id with no row returns 0 and is not cached, so it is queried again
                    // the next time.
                    if (!dr.Read())
                    {
                        return 0;
                    }

                    var cat = new Category();
                    cat.Active = true;
                    cat.Type = type;
                    cat.TitleFr = dr["Name"].DbNullToString();
                    cat.Ref = idRef.ToString();

                    //Parent?
                    var parent = dr["parent"].DbNullToInt64();
                    if (parent != 0)
                    {
                        cat.IdParent = GetCategory(parent, type);
                    }
                    else
                    {
                        cat.IdParent = GetRootCategoryImport();
                    }
                    cat.Save();
                    _categoryCacheIdRef[idRef] = cat.Id;
                    return cat.Id;
                }
            }
        }

        /// <summary>
        /// Looks for a direct child of the category root whose Ref is ImportWoocommerce and creates
        /// it if absent, then keeps its id for the rest of the page's life.
        /// </summary>
        private int GetRootCategoryImport()
        {
            if (_IdCatgoryRootImporting == 0)
            {
                var cat = Db.Categories.GetRoot().GetChildren(false).FirstOrDefault(c => c.Ref == "ImportWoocommerce");
                if (cat == null)
                {
                    cat = new Category();
                    cat.Active = true;
                    cat.Ref = "ImportWoocommerce";
                    cat.TitleFr = "ImportWoocommerce";
                    cat.Type = CategoryType.Category;
                    cat.IdParent = Oblelor.Database.DatabaseCategory.IdRoot;
                    cat.Save();
                }
                _IdCatgoryRootImporting = cat.Id;
            }
            return _IdCatgoryRootImporting;

        }

        private int _attribDisplayOrder;

        /// <summary>
        /// Names are normalized with Util.LowerCaseName before lookup and creation, so the cache
        /// key and the saved NameFr match; new attributes get the next display order and fixed
        /// filter settings.
        /// </summary>
        private int GetAttribut(string title)
        {
            if (string.IsNullOrWhiteSpace(title))
                return 0;

            title = Util.LowerCaseName(title);

            if (!_attributesCache.TryGetValue(title, out Attribut att))
            {
                att = new Attribut(Oblelor.GlobalDb.DefaultNotNull);
                att.NameFr = title;
                att.IsMatrix = true;
                att.CanAssignMultipleValues = true;
                att.DisplayOrder = _attribDisplayOrder++;
                att.SortingAutomatic = true;
                att.FilterLeftMenu = false;
                att.FilterProductPage = true;
                att.Save();
                _attributesCache.Add(title, att);
            }
            return att.Id;
        }

        /// <summary>
        /// Finds the attribute value by French or English title after the same normalization, adds
        /// and saves a new value when none matches, then replaces any value the product had for
        /// this attribute with it.
        /// </summary>
        void SetAttribut(Product pro, int idAttribut, string value)
        {
            if (idAttribut == 0  || string.IsNullOrWhiteSpace( value))
                return;

            value = Util.LowerCaseName(value);

            var attListe = GlobalDb.DefaultNotNull.Attributs.Cache(idAttribut);
            if (attListe == null)
            {
                // Nothing above catches this, so an unknown attribute id ends the whole product
                // import.
                throw new Exception($"Attribut #{idAttribut} do not exist");
            }
            if (attListe.Values == null)
                attListe.Values = new List<AttributValue>();

            var attVal = attListe.Values.FirstOrDefault(av => av.TitleFr == value || av.TitleEn == value);
            if (attVal == null)
            {
                attVal = new AttributValue() { TitleFr = value };
                attListe.Values.Add(attVal);
                attListe.Save();
            }
            pro.AttributeValues?.Remove(idAttribut);
            pro.AttributSet(idAttribut, attVal.Id);
        }
        /// <summary>
        /// Reads all WordPress users. An email already used by a local customer reuses that
        /// customer; otherwise a new customer is created with the WordPress password hash copied as
        /// it is. User metadata is then applied in both cases and the customer is saved.
        /// </summary>
        protected void cmdImportCustomer_Click(object sender, EventArgs e)
        {

            int newCustomerCount = 0;
            int alreadyPresentCount = 0;
            // ToDictionary throws if two local customers have emails that differ only in case,
            // since the comparer treats them as the same key.
            var customers = Db.Customers.Find().Where(c => !string.IsNullOrWhiteSpace(c.Email)).ToDictionary(c => c.Email, c => c, StringComparer.CurrentCultureIgnoreCase);
            using (var c = GetConnectionOpen())
            {
                using (var cmd = new MySqlCommand("select Id, user_email, user_pass, user_registered from " + WordPressPrefix + "users", c))
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var email = (string)dr["user_email"];
                            var idUser = (dr["id"]).DbNullToInt();
                            Customer customer;
                            if (customers.TryGetValue(email, out customer))
                            {
                                alreadyPresentCount++;
                            }
                            else
                            {
                                var hashed = (string)dr["user_pass"];

                                customer = new Customer();
                                customer.Newsletter = Pos.Shared.Settings.Current.NewsletterSubscribeByDefault;
                                customer.Email = email;
                                customer.Password = hashed;
                                customer.DateCreated = (DateTime)dr["user_registered"];
                            }
                            using (var c1 = GetConnectionOpen())
                            {

                                using (var cmd1 = new MySqlCommand($"select meta_key, meta_value from {WordPressPrefix}usermeta where user_id = {idUser}", c1))
                                {
                                    using (var dr2 = cmd1.ExecuteReader())
                                    {
                                        while (dr2.Read())
                                        {
                                            // Metadata is read by position: column 0 is the key
                                            // and column 1 the value, in the order of the select
                                            // list.
                                            var value = dr2[1].DbNullToString();
                                            if (!string.IsNullOrWhiteSpace(value))
                                            {
                                                switch ((string)dr2[0])
                                                {
                                                    case "first_name":
                                                        customer.FirstName = value;
                                                        break;
                                                    case "billing_first_name":
                                                        // continue moves on to the next metadata row, so a
                                                        // billing name only fills a name that is still empty
                                                        // at that point; a first_name row read later still
                                                        // overwrites it.
                                                        if (!string.IsNullOrWhiteSpace(customer.FirstName))
                                                            continue;
                                                        customer.FirstName = value;
                                                        break;
                                                    case "last_name":
                                                        customer.LastName = value;
                                                        break;
                                                    case "billing_last_name":
                                                        if (!string.IsNullOrWhiteSpace(customer.LastName))
                                                            continue;
                                                        customer.LastName = value;
                                                        break;
                                                    case "billing_phone":
                                                        customer.Phone = value;
                                                        break;
                                                    case "billing_country":
                                                        customer.CountryCode = value;
                                                        break;
                                                    case "billing_address_1":
                                                        customer.Address1 = value;
                                                        break;
                                                    case "billing_address_2":
                                                        customer.Address2 = value;
                                                        break;
                                                    case "billing_city":
                                                        customer.City = value;
                                                        break;
                                                    case "billing_state":
                                                        customer.ProvinceCode = value;
                                                        break;
                                                    case "billing_postcode":
                                                        customer.PostalCode = value;
                                                        break;
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            customer.Save();
                            newCustomerCount++;
                        }
                    }
                }
            }
            UserMessage.AddMessage(MsgCategory.S, $"Création de {newCustomerCount} client. ({alreadyPresentCount} déjà présent)");
        }
    }
}
