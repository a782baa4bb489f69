using System.IO;
using System.Text;

namespace Common
{
    /// <summary>Opens a text file whose encoding is not known: its byte order mark, else UTF-8 when its bytes are valid UTF-8, else Windows-1252.</summary>
    public static class StreamReaderAutoDetect
    {
        public static StreamReader GetReader(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var data = bytes.ToArray();
            Encoding encoding;
            try
            {
                new UTF8Encoding(false, true).GetString(data);
                encoding = Encoding.UTF8;
            }
            catch (DecoderFallbackException)
            {
                encoding = Encoding.GetEncoding(1252);
            }
            return new StreamReader(new MemoryStream(data), encoding, true);
        }
    }
}
