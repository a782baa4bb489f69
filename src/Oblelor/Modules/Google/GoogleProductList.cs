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

        /// <summary>The products as Google Analytics items (price with the order's best promotion), named in the language given.</summary>
        public static List<GoogleProduct> GetGoogleProducts(IEnumerable<Product> products, DatabaseCategory categories, InternetOrder order, string lang) =>
            products.Select(p => new GoogleProduct
            {
                item_id = p.Code ?? p.Id.ToString(),
                item_name = lang == "en" && !string.IsNullOrWhiteSpace(p.TitleEn) ? p.TitleEn : p.TitleFr,
                item_category = categories.Cache(p.IdCategoryDefault)?.GetTitle(lang),
                price = p.Price - (order?.GetBestPromotion(p).SinglePromo?.RebateAmount(p) ?? 0),
                quantity = 1,
            }).ToList();
    }
}
