using System.Collections.Generic;
using System.Text.RegularExpressions;
using Oblelor;
using Oblelor.Database;
using Pos.Shared;

namespace WebSite.Pages
{
    /// <summary>A portfolio of the portfolio module: its projects, each shown at /{lang}/Portfolio/{id}/{index}/ (table Portfolios).</summary>
    public class Portfolio : StandardObject
    {
        private static readonly DatabaseWithNotification<Portfolio> _table = new DatabaseWithNotification<Portfolio>("Portfolios", null);

        public Bilingual Title { get; set; } = new Bilingual();
        public List<PortfolioProject> Projects { get; set; } = new List<PortfolioProject>();

        public static List<Portfolio> Find() => _table.Find();

        public static Portfolio Select(int id) => _table.Get(id);

        public void Save() => _table.Upsert(this);

        /// <summary>The address of the project at that index, ending with its title for the reader.</summary>
        public string GetUrl(PortfolioProject project, int index) =>
            $"/{Translation.Lang}/Portfolio/{Id}/{index}/{Regex.Replace(project.Title?.Text ?? "", "[^A-Za-z0-9]+", "-").Trim('-').ToLowerInvariant()}";
    }
}
