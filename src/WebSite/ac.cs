namespace WebSite
{
    /// <summary>A pair of values handed to page script as {a, c}: a link's address and its text.</summary>
    public class ac<TA, TC>
    {
        public ac(TA a, TC c)
        {
            this.a = a;
            this.c = c;
        }

        public TA a { get; set; }
        public TC c { get; set; }
    }
}
