namespace Oblelor
{
    public static class GlobalDb
    {
        /// <summary>The site's database, created at start.</summary>
        public static IDatabase Default { get; set; }

        public static IDatabase DefaultNotNull => Default ?? throw new OblelorException("The database is not created yet");
    }
}
