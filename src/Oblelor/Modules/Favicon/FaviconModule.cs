using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.Hosting;

namespace Oblelor.Modules.Favicon
{
    /// <summary>
    /// The site's icon: writes it, from one picture, as /favicon.ico and the PNG files under
    /// /images/favicon/; once registered at start, the master pages link to them (FaviconLinks) while it is enabled.
    /// </summary>
    public class FaviconModule : IOblelorModule
    {
        private const string Folder = "/images/favicon/";
        private static FaviconModule _registered;
        private readonly IDatabase _db;

        public FaviconModule(IDatabase db)
        {
            _db = db;
            FaviconSetting = new FaviconSetting((Pos.Shared.Settings)db.Settings);
        }

        public FaviconSetting FaviconSetting { get; private set; }

        public void Register() => _registered = this;

        /// <summary>The links to the icon's files for a page's head; none while no module is registered or the icon is off.</summary>
        public static string Links
        {
            get
            {
                if (_registered == null)
                {
                    return "";
                }
                var setting = new FaviconSetting((Pos.Shared.Settings)_registered._db.Settings);
                if (!setting.IsEnable)
                {
                    return "";
                }
                var v = "?v=" + setting.Version;
                return $"<link rel=\"icon\" type=\"image/png\" sizes=\"32x32\" href=\"{Folder}favicon-32.png{v}\" />" +
                       $"<link rel=\"apple-touch-icon\" sizes=\"180x180\" href=\"{Folder}apple-touch-icon.png{v}\" />" +
                       $"<link rel=\"shortcut icon\" href=\"/favicon.ico{v}\" />";
            }
        }

        /// <summary>Writes the icon's files from the picture and turns the icon on.</summary>
        public void SetFavicon(Bitmap image)
        {
            var folder = HostingEnvironment.MapPath("~" + Folder);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "favicon-32.png"), Png(image, 32));
            File.WriteAllBytes(Path.Combine(folder, "apple-touch-icon.png"), Png(image, 180));
            File.WriteAllBytes(HostingEnvironment.MapPath("~/favicon.ico"), Ico(image, 16, 32, 48));

            FaviconSetting.IsEnable = true;
            FaviconSetting.Version = DateTime.Now.Ticks;
            FaviconSetting.Save();
        }

        /// <summary>The picture as a square PNG of that size, centred on a transparent ground.</summary>
        private static byte[] Png(Image image, int size)
        {
            using (var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Transparent);
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    var scale = (double)size / Math.Max(image.Width, image.Height);
                    int w = Math.Max(1, (int)(image.Width * scale)), h = Math.Max(1, (int)(image.Height * scale));
                    graphics.DrawImage(image, (size - w) / 2, (size - h) / 2, w, h);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>An ICO file holding the picture at each size, each as a PNG.</summary>
        private static byte[] Ico(Image image, params int[] sizes)
        {
            var pngs = sizes.Select(s => Png(image, s)).ToArray();
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)sizes.Length);
                var offset = 6 + 16 * sizes.Length;
                for (var i = 0; i < sizes.Length; i++)
                {
                    writer.Write((byte)(sizes[i] >= 256 ? 0 : sizes[i]));
                    writer.Write((byte)(sizes[i] >= 256 ? 0 : sizes[i]));
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((short)1);
                    writer.Write((short)32);
                    writer.Write(pngs[i].Length);
                    writer.Write(offset);
                    offset += pngs[i].Length;
                }
                foreach (var png in pngs)
                {
                    writer.Write(png);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
