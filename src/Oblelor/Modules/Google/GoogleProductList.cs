using System.Collections.Generic;
using System.Linq;
using Oblelor.Database;
using Pos.Shared;

namespace Oblelor.Modules.Google
{
    public static class GoogleProductList
    {
        /// <summary>The order's lines as Google Analytics items, named in the language given.</summary>
        public static List<GoogleProduct> GetGoogleProducts(InternetOrder order, DatabaseCategory categories, string lang) =>
            order.Lines.Select(l => new GoogleProduct
            {
                item_id = l.Product?.Code ?? l.IdProduct.ToString(),
                item_name = lang == "en" ? l.Product?.TitleEn : l.Product?.TitleFr,
                price = l.UnitPrice,
                quantity = l.Qty,
            }).ToList();
    }
}
