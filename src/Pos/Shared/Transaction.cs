namespace Pos.Shared
{
    public class Transaction
    {
        /// <summary>Tax code of a taxable sale: the standard taxes.</summary>
        public const char DefautTax = 'S';
    }
}
