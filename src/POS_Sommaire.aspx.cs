/*
 * Shows the cart summary for the session order. Saved orders are reloaded from the database and
 * recalculated, and the fresh copy is stored back in the session. A missing order, or one no
 * longer in the cart, clears the session and returns to the last page visited. Page_Load forces
 * pickup when no store ships by mail and warns when a shipped cart mixes stock and out-of-stock
 * items. Page_PreRender then removes lines that can no longer be ordered and saves once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Pos.Shared;
using UtilWeb=Pos.Shared.UtilWeb;

namespace WebSite
{
    public class POS_Sommaire : PublicPage  
    {
        private InternetOrder _order;

        protected void Page_Load(object sender, EventArgs e)
        {
            ScriptManagerExtentions.SetBodyClass(ClientScript, "summarypage");            
            _order = SessionVariable.CurrentOrder;
            // An order with Id 0 isn't stored yet, so the session instance is used as is.
            if(_order!=null && _order.Id!=0)
            {
                _order = InternetOrder.Select(_order.Id);
                // Select may return null, so Recalculate is null-conditional and the null case is
                // redirected below.
                _order?.Recalculate();
            }
            RedirectionToConfirmationIfOrderIsCompleted(_order);
            if (_order == null || _order.Status != InternetOrderStatus.IN_CART)
            {
                SessionVariable.CurrentOrder = null;
                Response.Redirect(SessionVariable.LastPageVisited.ToString());
                return;
            }
            // The reloaded instance replaces the session copy;
            // RemoveProductDeletedOrInactiveFromCart reads the order from the session.
            SessionVariable.CurrentOrder = _order;
            if(_order!=null)
            {
                if (!Db.Stores.CanShipByMail())
                {
                    if (_order.IsShippedByMail)
                    {
                        _order.Delivery = Oblelor.DeliveryOption.PICKUP;
                        _order.Save("no store ship");
                    }
                    ClientScript.RegisterStartupScript(this.GetType(), "IsShipping", "$('#rowSummaryShip').hide();", true);
                }
                // The warning appears only on first load, for shipped orders with more than one
                // line, at least one in stock and one not. Lines with a null Product count as
                // neither.
                if (!IsPostBack && _order.IsShipping && _order.Lines.Count > 1 && _order.Lines.Any(l => l.Product?.IsInStock(_order) == true) && _order.Lines.Any(l => l.Product?.IsInStock(_order) == false))
                {
                    UserMessage.AddMessage(MsgCategory.Danger, Translation.GetText("WarningProductShippedWhenAllAvailable"));
                }
                var popMessage = Translation.Current.GetEntry("MessageCartFooter");
                // The popup message is registered only when its translation isn't blank.
                if (!string.IsNullOrWhiteSpace(popMessage.Text))
                {
                    UtilWeb.RegisterJavascriptVariable(this, "_popMessage", new { modaltitle = Translation.Current.GetEntry("MessageCartFooterTitle").Text, modalmessage = popMessage.Text });
                }
                RegisterFacebookScriptInitCheckout(_order);
            }
            Translation.AddToPage(this, "StoreNoSelected");
            Translation.AddToPage(this, "ContinueShopping");
        }
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // PreRender runs after postback handlers, so the cleanup sees the cart as they left
            // it.
            RemoveProductDeletedOrInactiveFromCart();
        }
        private void RemoveProductDeletedOrInactiveFromCart()
        {
            var order = SessionVariable.CurrentOrder;
            if(order==null || order.Status!=InternetOrderStatus.IN_CART)
            {
                return;
            }
            bool save = false;

            // Lines are copied to an array first because removing from order.Lines while
            // enumerating it would fail.
            var productCannotBeOrderByCustomer = order.Lines.Where(l => { var p = l.Product; return (p == null || !p.CanBeAddedToCart(order)); }).ToArray();
            foreach (var line in productCannotBeOrderByCustomer)
            {
                var product = line.Product;
                // Only lines with an existing product get a message with a search link;
                // null-product lines are dropped silently.
                if(product!=null)UserMessage.AddMessage(MsgCategory.Info, 
                    string.Format(Translation.GetText("CartProductRemoved"), product.TitleFull), 
                    Translation.GetText("CartProductRemovedTitle"),
                    $"Search.aspx?idCat={product.IdCategoryDefault}&q={HttpUtility.UrlEncode(product.TitleFull)}",
                    Translation.GetText("CartProductRemovedSuggestion"));
                
                order.Lines.Remove(line);
                save = true;
            }
            // A second removal pass; either pass sets the flag so the order is saved only once.
            if(order.RemoveProductCantBeOrdered())
            {
                save = true;
            }
            if(save)
            {
                order.Save("remove product can't be ordered");
            }
        }
        protected string CartSummaryHtml
        {
            get { return _order.CartSummaryHtml; }
        }
    }
}
