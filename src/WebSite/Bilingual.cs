namespace WebSite
{
    /// <summary>A text in French and English.</summary>
    public class Bilingual
    {
        public string Fr { get; set; }
        public string En { get; set; }

        public string this[string lang] => lang == "en" ? En : Fr;
    }
}
