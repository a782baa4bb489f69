namespace Pos.Shared
{
    /// <summary>The portfolio module (private setting ModulePortfolioSettings, in JSON).</summary>
    public class PortfolioSettings
    {
        public bool Enable { get; set; }
        public bool CanCreate { get; set; }
    }
}
