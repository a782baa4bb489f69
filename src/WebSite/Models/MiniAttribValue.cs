namespace WebSite.Models
{
    /// <summary>A value of an attribute, for the variant chooser's script.</summary>
    public class MiniAttribValue
    {
        public int Id;
        public string Text;
    }
}
