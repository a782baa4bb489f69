namespace WebSite.Models
{
    /// <summary>The free text of the home page, for its script (_freeText).</summary>
    public class FreeTextApi
    {
        public string Title { get; set; }
        public string Html { get; set; }
    }
}
