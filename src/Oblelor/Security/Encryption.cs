using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Pos.Shared;

namespace Oblelor.Security
{
    /// <summary>
    /// Values sent in e-mailed links: AES over "expiry|value", in base 64, with the key of the
    /// private setting EncryptionKey that the point-of-sale program shares with the site.
    /// </summary>
    public static class Encryption
    {
        /// <summary>The value of the link; "EXPIRED" once its time is past, or when it can't be read (no key, not one of ours).</summary>
        public static string DecryptWithDate(string text)
        {
            var key = Settings.Current.GetPrivate("EncryptionKey");
            if (string.IsNullOrEmpty(key))
            {
                return "EXPIRED";
            }
            try
            {
                var data = Convert.FromBase64String(text);
                using (var aes = Aes.Create())
                using (var sha = SHA256.Create())
                {
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                    var iv = new byte[16];
                    Array.Copy(data, iv, 16);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    using (var stream = new CryptoStream(new MemoryStream(data, 16, data.Length - 16), decryptor, CryptoStreamMode.Read))
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        var plain = reader.ReadToEnd();
                        var separator = plain.IndexOf('|');
                        var expiry = DateTime.ParseExact(plain.Substring(0, separator), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                        return DateTime.UtcNow > expiry.ToUniversalTime() ? "EXPIRED" : plain.Substring(separator + 1);
                    }
                }
            }
            catch (Exception)
            {
                return "EXPIRED";
            }
        }
    }
}
