using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WebSite;

namespace Pos.Shared
{
    /// <summary>The site's pictures.</summary>
    public static class Images
    {
        /// <summary>The images not sent yet to the image host (ImageUpload.UploadFile), by id.</summary>
        public static List<ImageIdMd5> GetImagesToSync()
        {
            var list = new List<ImageIdMd5>();
            using (var conn = Sql.GetConnection())
            using (var reader = Sql.CreateCommand(conn, "select id, md5 from images where DateSync is null order by id").ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(new ImageIdMd5 { Id = reader.GetInt32(0), Md5 = Sql.DbNullToString(reader[1], null) });
                }
            }
            return list;
        }

        /// <summary>What an image shows: a product's picture, the site's (active) content, a reference picture.</summary>
        public enum Type
        {
            Product,
            Active,
            Reference,
        }

        public static int GetNbImages() => Convert.ToInt32(Sql.ExectScalar("select count(*) from images"));

        /// <summary>Every image is to be sent again.</summary>
        public static void ResetSync() => Sql.ExectSql("update images set DateSync = null");

        /// <summary>
        /// The picture as a JPEG, scaled down so that neither side exceeds maxSize pixels; null when
        /// the JPEG would not be smaller than the original file (length bytes) and the picture needs no scaling.
        /// </summary>
        public static byte[] CompressToJpg(Image img, int length, int maxSize)
        {
            var scale = Math.Min(1.0, (double)maxSize / Math.Max(img.Width, img.Height));
            var width = Math.Max(1, (int)Math.Round(img.Width * scale));
            var height = Math.Max(1, (int)Math.Round(img.Height * scale));
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(img, 0, 0, width, height);
                }
                var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, 85L);
                bitmap.Save(stream, codec, parameters);
                return scale < 1 || stream.Length < length ? stream.ToArray() : null;
            }
        }
    }
}
