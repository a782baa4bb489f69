namespace Oblelor
{
    public static class GlobalSettings
    {
        /// <summary>The settings of the running site, set at start.</summary>
        public static ISettings Default { get; set; }
    }
}
