using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Oblelor.Security
{
    public static class UtilCrypto
    {
        private const string Salt = "Oblelor";

        /// <summary>The MD5 of the salted text (the stored form of a password).</summary>
        public static string ComputeMd5WithSalt(string text) => ComputeMd5(Salt + text);

        /// <summary>The MD5 of the text, in lower-case hexadecimal.</summary>
        public static string ComputeMd5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
