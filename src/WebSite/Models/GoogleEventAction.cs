namespace WebSite.Models
{
    /// <summary>Google Analytics (gtag) e-commerce events.</summary>
    public enum GoogleEventAction
    {
        view_item_list,
    }
}
