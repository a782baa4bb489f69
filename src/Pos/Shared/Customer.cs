using Oblelor;

namespace Pos.Shared
{
    public class Customer : StandardObject
    {
        /// <summary>Province of the customers who gave none: the default store's.</summary>
        public static string DefaultProvinceCode { get; set; } = "QC";

        /// <summary>Name of the default province, found again from DefaultProvinceCode when set to null.</summary>
        public static string DefaultProvince { get; set; }

        public string Email { get; set; }
    }
}
