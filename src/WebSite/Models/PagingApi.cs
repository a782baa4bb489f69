namespace WebSite.Models
{
    /// <summary>Where the page of a listing stands: products shown (from 1), their total, the page (from 1) and the number of pages.</summary>
    public class PagingApi
    {
        public int ProductIndexStart;
        public int ProductIndexLast;
        public int ProductIndexTotal;
        public int PageIndex;
        public int PageTotal;
    }
}
