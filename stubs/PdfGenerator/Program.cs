// Stand-in for the PDF micro-service that the site's PdfGeneratorFromMicroService calls (private
// setting _PdfGeneratorUrl, which ./start sets to http://127.0.0.1:8191/pdf): GET /pdf?url=<page> fetches the
// page and answers a PDF (PdfPig, Helvetica) of the page's text, line by line. No layout, no images.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

static class Program
{
    static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

    static int Main(string[] a)
    {
        var at = Array.IndexOf(a, "--port");
        var port = at >= 0 && at + 1 < a.Length ? int.Parse(a[at + 1]) : 8191;
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"PDF stand-in on http://127.0.0.1:{port}/pdf?url=");
        while (true)
        {
            var context = listener.GetContext();
            Task.Run(() => Answer(context));
        }
    }

    static async Task Answer(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var url = context.Request.QueryString["url"];
            if (context.Request.Url!.AbsolutePath != "/pdf" || string.IsNullOrWhiteSpace(url))
            {
                response.StatusCode = 404;
                return;
            }
            var html = await Http.GetStringAsync(url);
            var pdf = ToPdf(ToLines(html));
            response.ContentType = "application/pdf";
            await response.OutputStream.WriteAsync(pdf);
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {url}: {pdf.Length} bytes");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ex.Message}");
            response.StatusCode = 502;
            await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(ex.Message));
        }
        finally
        {
            response.Close();
        }
    }

    /// <summary>The text of the page's body, a line for each block (paragraph, row, title, break).</summary>
    static List<string> ToLines(string html)
    {
        var text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|h\d|li|table|thead|tbody)>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"<[^>]*>", " ");
        return WebUtility.HtmlDecode(text).Split('\n')
            .Select(l => Regex.Replace(l, @"\s+", " ").Trim())
            .Where(l => l.Length > 0).ToList();
    }

    static byte[] ToPdf(List<string> lines)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        PdfPageBuilder? page = null;
        double y = 0;
        foreach (var line in lines)
        {
            if (page == null || y < 40)
            {
                page = builder.AddPage(PageSize.Letter);
                y = 750;
            }
            try
            {
                page.AddText(line, 10, new PdfPoint(40, y), font);
            }
            catch (InvalidOperationException)
            {
                // A character that Helvetica's encoding lacks: the line without its accents.
                page.AddText(Ascii(line), 10, new PdfPoint(40, y), font);
            }
            y -= 14;
        }
        if (page == null)
        {
            builder.AddPage(PageSize.Letter);
        }
        return builder.Build();
    }

    static string Ascii(string text) =>
        new string(text.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray());
}
