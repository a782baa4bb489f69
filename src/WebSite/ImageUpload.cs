using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Pos.Shared;

namespace WebSite
{
    /// <summary>Sends the images of the table images to the image host (setting ImageHostUrl).</summary>
    public static class ImageUpload
    {
        /// <summary>Stores the image in the table images (the sync sends it to the host later); returns its id.</summary>
        public static int UploadImage(byte[] data) =>
            Convert.ToInt32(Sql.ExectScalar("insert into images (data) values (@d); select SCOPE_IDENTITY()", new SqlParameter("@d", data)));

        /// <summary>
        /// Stores the image as UploadImage(data), as a smaller JPEG first when compress is set and that gives one;
        /// md5 (when known) is recorded with it. The table keeps no kind of image: type tells only the caller's use.
        /// </summary>
        public static int UploadImage(byte[] data, bool compress, Images.Type type = Images.Type.Product, string md5 = null)
        {
            if (compress)
            {
                using (var stream = new System.IO.MemoryStream(data))
                using (var img = System.Drawing.Image.FromStream(stream))
                {
                    data = Images.CompressToJpg(img, data.Length, 2000) ?? data;
                }
            }
            return Convert.ToInt32(Sql.ExectScalar("insert into images (data, md5) values (@d, @md5); select SCOPE_IDENTITY()", new SqlParameter("@d", data), new SqlParameter("@md5", (object)md5 ?? DBNull.Value)));
        }

        /// <summary>Sends the image #idImage (its MD5, computed when not known) and records it as sent; throws when the host refuses it.</summary>
        public static void UploadFile(int idImage, string md5)
        {
            var data = Sql.ExectScalar("select data from images where id = @id", new SqlParameter("@id", idImage)) as byte[];
            if (data == null)
            {
                throw new InvalidOperationException($"Image #{idImage} introuvable");
            }
            if (string.IsNullOrWhiteSpace(md5))
            {
                using (var hash = MD5.Create())
                {
                    md5 = string.Concat(hash.ComputeHash(data).Select(b => b.ToString("x2")));
                }
            }
            using (var client = new WebClient())
            {
                client.UploadData(Settings.Current.ImageHostUrl + idImage + "?md5=" + md5, "PUT", data);
            }
            Sql.ExectSql("update images set md5 = @md5, DateSync = getdate() where id = @id", new[] { new SqlParameter("@md5", md5), new SqlParameter("@id", idImage) });
            Pos.LogFile.Log("sync-image", $"#{idImage} {md5} envoyée", perDay: true);
        }
    }
}
