namespace WebSite
{
    /// <summary>A pair of values handed to page script as {k, v}: an id and its name.</summary>
    public class h<TK, TV>
    {
        public h(TK k, TV v)
        {
            this.k = k;
            this.v = v;
        }

        public TK k { get; set; }
        public TV v { get; set; }
    }
}
