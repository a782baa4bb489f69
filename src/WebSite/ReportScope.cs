namespace WebSite
{
    /// <summary>The sales a Report counts; the values are the positions of the report page's list.</summary>
    public enum ReportScope
    {
        All = 0,
        /// <summary>Sales made at the stores' counters.</summary>
        Store = 1,
        /// <summary>Sales made on the web site.</summary>
        Web = 2,
    }
}
