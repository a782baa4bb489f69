namespace Pos.Shared
{
    /// <summary>The accounting software the sales are exported to.</summary>
    public enum AccountingPlatform
    {
        None,
        QB,
        Acomba,
        Sage50,
        Avantage,
    }
}
