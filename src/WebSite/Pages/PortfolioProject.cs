namespace WebSite.Pages
{
    /// <summary>A project of a portfolio.</summary>
    public class PortfolioProject
    {
        public Bilingual Title { get; set; } = new Bilingual();
        public Bilingual Description { get; set; } = new Bilingual();
    }
}
