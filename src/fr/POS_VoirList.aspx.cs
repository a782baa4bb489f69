/*
 * Shows a customer's wish list identified by the code query parameter. A request without a code is
 * sent to the logged-in customer's own list URL: an anonymous visitor is sent to login, and a
 * customer without a wish-list code gets a new GUID code saved first. With a code, the owning
 * customer is looked up, and each item whose product still loads is formatted into the
 * templateWishList markup.
 */
using Pos.Shared;
using System;
using System.Linq;
using System.Text;
using System.Web.UI;

namespace WebSite.Fr
{
    public partial class POS_VoirList : PublicPage
    {
        private Customer _customer;
        private WishList _wishlist;

        protected void Page_Load(object sender, EventArgs e)
        {
            var code = Request.QueryString["code"];

            if (string.IsNullOrWhiteSpace(code))
            {
                // Redirect to mylist
                _customer = SessionVariable.CurrentCustomer;
                if (_customer == null)
                {
                    Response.Redirect("Login.aspx?action=Wishlish");
                    return;
                }

                if (string.IsNullOrWhiteSpace(_customer.WishListCode))
                {
                    _customer.WishListCode = Guid.NewGuid().ToString();
                    _customer.Save();
                }

                // Response.Redirect with a single argument ends the response, so the lookup below
                // runs only on requests that carry a code.
                Response.Redirect(Request.Url.AbsolutePath + "?code=" + _customer.WishListCode);
            }

            _customer = Db.Customers.GetByWishlistCode(code);

            if (_customer == null)
            {
                UserMessage.AddMessage(MsgCategory.Warning, "Cette liste cadeaux n'existe plus");
                return;
            }

            Title += " " + _customer.Name;

            // Visitors other than the list's owner get a startup script that hides the
            // .retireDeListe elements.
            if (_customer.Id != SessionVariable.CurrentCustomerId)
            {
                System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "hide remove from wishlist", $"$('.retireDeListe').hide();", true);
            }

            _wishlist = WishList.GetWishList(_customer.Id);

            divEmptyList.Visible = true;
            if (templateWishList != null)
            {
                string template = templateWishList.Text;
                var sb = new StringBuilder();
                var titles = new StringBuilder();
                // Unpurchased items carry DateTime.MinValue, the smallest date, so they are listed
                // before purchased ones.
                foreach (WishListItem item in _wishlist.Items.OrderBy(item => item.DatePurchased))
                {
                    Product product = Product.Cache(item.IdProduct);

                    if (product != null)
                    {
                        divEmptyList.Visible = false;
                        var bought = item.DatePurchased != DateTime.MinValue;
                        // Placeholders: {0} title, {1} thumbnail, {2} the productBought class or
                        // null, {3} category and brand, {4} price HTML with the best single
                        // promotion, {5} product URL, {6} the bought flag, {7} product id, {8}
                        // owner's first name, {9} owner's id.
                        sb.AppendFormat(template, product.Title, product.GetThumbnail(0), bought ? "productBought" : null, product.CategoryBrandStr, product.GetPriceHtml(SessionVariable.CurrentOrder.GetBestPromotion(product).SinglePromo, "product-price"), product.GetUrl(), bought, product.Id, WishlishFirstName, _customer?.Id);
                        titles.Append(product.TitleWithBrand + ", ");
                    }
                    else
                    {
                        // Items whose product no longer loads are removed instead of shown.
                        WishList.Remove(SessionVariable.CurrentCustomerId, item.IdProduct);
                    }
                }
                templateWishList.Text = sb.ToString();
                MetaDescription = titles.ToString();
            }
        }

        protected string WishlishFirstName => _customer?.FirstName;
    }
}
