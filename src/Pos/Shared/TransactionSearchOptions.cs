namespace Pos.Shared
{
    /// <summary>What Transaction.Find reads besides the transactions themselves.</summary>
    public enum TransactionSearchOptions
    {
        None = 0,
    }
}
