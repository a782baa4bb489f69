/*
 * Creates products from a Facebook data export copied under App_Data. Page_Load shows the import
 * button only when the export folder exists. The click handler reads each album JSON file in the
 * album subfolder, repairs its text encoding, and turns every titled photo not yet imported into a
 * product in a category named after the album. The photo is attached when its file is present. A
 * photo's creation timestamp is stored as the product's IdReference, which is how later runs
 * recognise photos already imported.
 */
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin.import
{
    public partial class ImportFacebook : System.Web.UI.Page
    {
        /// <summary>
        /// Shape of one album JSON file as deserialized by Json.NET; the field names match the JSON
        /// keys.
        /// </summary>
        public class FacebookAlbums
        {
            public string name;
            public FacebookAlbumnPhoto[] photos;

        }

        public class FacebookAlbumnPhoto
        {
            public string uri;
            public string title;
            public int creation_timestamp;
        }

        private const string ImportFolder = "photos_and_videos";
        /// <summary>
        /// Full path
        /// </summary>
        public string ImportPath
        {
            get
            {
                return Server.MapPath($"~/App_Data/{ImportFolder}");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!System.IO.Directory.Exists(ImportPath))
            {
                UserMessage.AddMessage(MsgCategory.Info, $"Copier le repertoire '{ImportFolder}' dans 'app_data' sur le serveur");
                return;
            }

            cmdImport.Visible = true;
        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {
            string folder = Path.Combine(ImportPath, "album");
            if (!System.IO.Directory.Exists(folder))
            {
                UserMessage.AddMessage(MsgCategory.Info, $"le répertoire albumn n'est pas présent");
                return;
            }

            // Products with a non-zero IdReference, keyed by it, so photos whose timestamp is
            // already used are skipped.
            Dictionary<int, Product> productByIdRef = new Dictionary<int, Product>();
            foreach (Product product in Product.FindAll())
            {
                if (product.IdReference != 0)
                {
                    productByIdRef[product.IdReference] = product;
                }
            }

            int albumnCount = 0;
            int nbProductImported = 0;

            // Load JSON file
            Encoding enc = Encoding.UTF8;
            foreach (var file in System.IO.Directory.EnumerateFiles(folder))
            {
                string s = (System.IO.File.ReadAllText(file, enc));

                Encoding iso = Encoding.GetEncoding("ISO-8859-1");
                string unescaped = Regex.Replace(s, @"\\u00([89a-fA-F][0-9a-fA-F])", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                s = Encoding.UTF8.GetString(iso.GetBytes(unescaped));

                var albums = JsonConvert.DeserializeObject<FacebookAlbums>(s);
                Category cat = null;
                // Albums without a name leave cat null, and their products get no default
                // category.
                if (!string.IsNullOrWhiteSpace(albums.name))
                {
                    cat = Admin.ImportProductHelper.GetCategoryOrCreated(albums.name, null);
                }

                albumnCount++;
                foreach (var picture in albums.photos)
                {
                    // Untitled photos are ignored, and a timestamp already in productByIdRef means
                    // the photo was imported before.
                    if (!string.IsNullOrWhiteSpace(picture.title) && !productByIdRef.TryGetValue(picture.creation_timestamp, out Product product))
                    {
                        // New product
                        product = new Product(true);
                        product.TitleFr = picture.title;
                        product.IdReference = picture.creation_timestamp;
                        if (cat != null)
                        {
                            product.IdCategoryDefault = cat.Id;
                        }
                        // picture.uri is relative to the export root under App_Data. A missing
                        // file still yields a product, just without a picture.
                        string fullPathPicture = Server.MapPath("~/App_Data/" + picture.uri);

                        if (File.Exists(fullPathPicture))
                        {
                            product.AddPicture(ImageUpload.UploadImage(File.ReadAllBytes(fullPathPicture), true, Pos.Shared.Images.Type.Product));
                        }

                        product.Save();
                        nbProductImported++;
                    }
                }
            }
            // Albums are counted for every file read, while products are counted only when
            // created.
            UserMessage.AddMessage(MsgCategory.Info, "Albums importés: " + albumnCount);
            UserMessage.AddMessage(MsgCategory.Info, "Produits importés: " + nbProductImported);
        }
    }
}
