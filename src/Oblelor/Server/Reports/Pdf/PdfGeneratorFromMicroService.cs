using System;
using System.Net;
using Pos.Shared;

namespace Oblelor.Server.Reports.Pdf
{
    /// <summary>Makes PDFs of the site's pages through the PDF micro-service (private setting PdfGeneratorUrl), which fetches the page itself.</summary>
    public class PdfGeneratorFromMicroService
    {
        /// <summary>The PDF of the page at that address.</summary>
        public byte[] FromUri(Uri uri)
        {
            using (var client = new WebClient())
            {
                return client.DownloadData(Settings.Current.PdfGeneratorUrl + "?url=" + Uri.EscapeDataString(uri.ToString()));
            }
        }
    }
}
