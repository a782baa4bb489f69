using System.Web;
using System.Web.SessionState;
using Oblelor.Api;
using Pos.Shared;
using WebSite;

namespace Oblelor.Modules.Payment
{
    /// <summary>
    /// ajax/cart/add?id=&amp;qty=: puts the product in the visitor's cart (saved, and remembered by the
    /// cookie "ido" that the start of a session reads back); answers the cart's item count and subtotal.
    /// </summary>
    public class ApiCartAdd : ApiBaseJson, IRequiresSessionState
    {
        public override string HandlerPath => "ajax/cart/add";

        public override object _ProcessRequest(HttpContext context)
        {
            var product = Db.Products.Get(Util.StrToInt(context.Request["id"]));
            var order = SessionVariable.CurrentOrder;
            if (product == null || !product.CanBeAddedToCart(order))
            {
                context.Response.StatusCode = 400;
                return new { Error = product == null ? Translation.GetText("ProductNotFound") : InternetOrder.OutOfStockText };
            }
            order.AddItem(product, Util.StrToInt(context.Request["qty"], 1));
            order.SourceWeb = true;
            order.Save("add to cart");
            context.Response.Cookies.Add(new HttpCookie("ido", order.Id.ToString()) { Expires = System.DateTime.Today.AddMonths(1), HttpOnly = true });
            return new { order.NbItems, order.SubTotalItem, Url = OnlineCart.GetCartUrl() };
        }
    }
}
