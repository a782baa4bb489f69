namespace Oblelor.Modules.Google
{
    /// <summary>An item of a Google Analytics e-commerce event.</summary>
    public class GoogleProduct
    {
        public string item_id { get; set; }
        public string item_name { get; set; }
        public string item_category { get; set; }
        public decimal price { get; set; }
        public decimal quantity { get; set; }
    }
}
