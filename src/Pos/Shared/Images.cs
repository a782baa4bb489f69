using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Pos.Shared
{
    /// <summary>The site's pictures.</summary>
    public static class Images
    {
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
