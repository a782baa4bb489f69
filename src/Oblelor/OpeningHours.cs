namespace Oblelor
{
    /// <summary>When a store is open: one entry a day of the week, Sunday first (as "9:00-17:00").</summary>
    public class OpeningHours
    {
        public string[] Normal { get; set; }
    }
}
