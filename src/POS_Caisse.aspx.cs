/*
 * Checkout step that collects the buyer's contact, billing and shipping details for the session's
 * cart and then sends them to payment. Page_Load sends the visitor away when there is no order,
 * the cart is empty or no store can be settled. It also handles gift-card removal from the query
 * string, fills the form from the order's customer on first load, and switches to pickup when no
 * store ships by mail. Page_PreRender decides which sections show and emits tracking script.
 * cmdComplete_Click validates the order and reconciles the typed email with existing customers. It
 * copies the form into the customer and the order's addresses, saves customer then order, and
 * redirects to payment. Every handler and property relies on _order having been set in Page_Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Pos.Shared;
using LogFile=Pos.LogFile;
using Newtonsoft.Json;
using Google= Oblelor.Modules.Google;
using UtilCrypto=Oblelor.Security.UtilCrypto;
using DeliveryOption=Oblelor.DeliveryOption;

namespace WebSite
{
    public class POS_Caisse : PublicPage  
    {
        /// <summary>
        /// Taken from the session in Page_Load; all later members read it without their own null
        /// check.
        /// </summary>
        private InternetOrder _order;
        protected TextBox fname;
        protected TextBox lname;
        protected TextBox email;
        protected RegularExpressionValidator rRegExEmail;
        protected TextBox phone;
        /// <summary>
        /// txtCell, txtAddress2 and txtShipAddress2 are null-checked wherever used, so the markup
        /// may omit them; the other address boxes are always dereferenced.
        /// </summary>
        protected TextBox txtCell;
        protected TextBox txtAddress1;
        protected TextBox txtAddress2;
        protected TextBox txtCity;
        protected TextBox zip;
        protected System.Web.UI.HtmlControls.HtmlGenericControl sectionShipping;
        protected RadioButton radShippingAddressSame;
        protected RadioButton radShippingAddressDifferent;
        protected TextBox txtShipAddress1;
        protected TextBox txtShipAddress2;
        protected TextBox txtShipCity;
        protected TextBox txtShipPostalCode;

        protected System.Web.UI.HtmlControls.HtmlGenericControl divCreateAccount;

        /// <summary>
        /// Only txtPasswordConfirm is read, through a null-conditional; txtPassword isn't read in
        /// this class.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.TextBox txtPasswordConfirm;

        
        protected System.Web.UI.HtmlControls.HtmlGenericControl divReferral;
        protected System.Web.UI.WebControls.DropDownList lstReferal;
        protected System.Web.UI.WebControls.TextBox txtReferal;
        
        protected System.Web.UI.WebControls.TextBox txtComment;
        protected System.Web.UI.WebControls.Button cmdComplete;
        protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;

        protected void Page_Load(object sender, EventArgs e)
        {
            ScriptManagerExtentions.SetBodyClass(ClientScript, "page-caisse");

            _order = SessionVariable.CurrentOrder;
            if (_order == null)
            {
                // The return keeps the rest of Page_Load from touching a null order.
                Response.Redirect("../");
                return;
            }
            // ValidateStoreIsSet may change the order's store and queue a warning; an empty cart
            // or an unresolved store sends the visitor back to the cart.
            if(_order.IsEmpty || !ValidateStoreIsSet())
            {
                Response.Redirect(OnlineCart.GetCartUrl());
            }
            if(Request.QueryString["removeGift"] != null)
            {
                // Removes every gift card with the given number. If GiftCards is null the lifted
                // comparison null > 0 is false, so nothing is saved and there is no redirect.
                if(_order.GiftCards?.RemoveAll(g=>g.Number==Request.QueryString["removeGift"])>0)
                {
                    _order.Save("remove gift");
                    Response.Redirect("POS_Caisse.aspx#giftCardsActive");
                }
            }
            if (!IsPostBack)
            {
                // Prefill happens only on first load, so posted values aren't overwritten, and
                // only when the session allows showing personal details.
                if (SessionVariable.CanDisplayPersonalInfo)
                    BindUserInformation();
            }
            // HasShippingAddress is nullable, so null counts as false here; the script switches
            // the client to the "different address" view.
            if (_order.HasShippingAddress == true)
                ClientScript.RegisterStartupScript(this.GetType(), "radShippingAddressDifferent", "$('#radShippingAddressDifferent').click();$('#divShippingAddress').show();", true);

            if (rRegExEmail != null)
            {
                rRegExEmail.ValidationExpression = "^(([-._+0-9a-zA-Z'])+@(([0-9a-zA-Z])+([-0-9a-zA-Z])*\\.)+[a-zA-Z]{2,9})$";
            }
            UtilWeb.RegisterJavascriptVariable(this, "shippingCountries", Settings.Current.ShippingCountries);

            RegisterFacebookScriptInitCheckout(_order);

            // When no store can ship by mail, a mail order is changed to PICKUP and saved, and the
            // shipping summary row is hidden.
            if (!Db.Stores.CanShipByMail())
            {
                if (_order.IsShippedByMail)
                {
                    _order.Delivery = DeliveryOption.PICKUP;
                    _order.Save("no store ship");
                }
                ClientScript.RegisterStartupScript(this.GetType(), "IsShipping", "$('#rowSummaryShip').hide();", true);
            }
            Translation.AddMultipleToPage(this, "NotesAndComments", "Payment", "CountryNotDeserved");
        }

        /// <summary>
        /// Returns false when the customer still has to pick a store or drop location. A stored
        /// store that no longer exists, or can't handle the order's delivery, is cleared to 0
        /// first, so the checks below can choose again.
        /// </summary>
        private bool ValidateStoreIsSet()
        {
            if (_order.IdStore != 0)
            {
                var store = Db.Stores.Get(_order.IdStore);
                if(store==null)
                {
                    _order.SetStore(0, CookieManagement);
                }
                else
                {
                    if(!store.Can(_order.Delivery))
                    {
                        _order.SetStore(0, CookieManagement);
                    }
                }
            }
            if (_order.Delivery == DeliveryOption.DROP_AGENCY)
            {
                // DROP_AGENCY always uses the default store, but still fails until a DropLocation
                // is set. This call passes no CookieManagement, unlike the others.
                _order.SetStore(Settings.Current.IdStoreDefault);
                if(string.IsNullOrWhiteSpace(_order.DropLocation))
                {
                    UserMessage.AddMessage(MsgCategory.Warning, Translation.GetText("YouMustSelectAStore"));
                    return false;
                }
            }
            else if (_order.IdStore == 0)
            {
                // One candidate store is chosen automatically. Example: two stores able to do
                // PICKUP with PickStoreEnable on gives a warning and false. Zero candidates, or
                // SHIPPING delivery, passes with IdStore left at 0.
                var stores = Pos.Shared.DatabaseInterface.StoresThatCanDelivery(_order, _order.Delivery).ToArray();
                if (stores.Length == 1)
                {
                    _order.SetStore(stores[0].Id, CookieManagement);
                }
                else if (Pos.Shared.Settings.Current.PickStoreEnable && _order.Delivery!=DeliveryOption.SHIPPING)
                {
                    UserMessage.AddMessage(MsgCategory.Warning, Translation.GetText("YouMustSelectAStore"));
                    return false;
                }
            }
            return true;
        }        
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Account features are hidden through CSS here and through a client flag further down
            // when self-registration is off.
            if(!Settings.Current.CanCreateAccount)
            {
                Page.Header.Controls.Add(new System.Web.UI.LiteralControl(@"<style>.account-management {display:none !important}</style>"));
            }
            
            if (divReferral != null)
            {
                // Shown only when referrals are enabled and configured, and hidden again for a
                // customer whose Source is already set.
                divReferral.Visible = Settings.Current.EnableReferrals && Settings.Current.Referrals != null;
                if (divReferral.Visible)
                {
                    if(!string.IsNullOrEmpty(_order.Customer?.Source))
                    {
                        divReferral.Visible = false;
                    }
                    else
                    {
                        // The setting is split on '|' and blanks are dropped, so "Friend||Radio"
                        // adds two items. They are appended after the markup's items.
                        // cmdComplete_Click treats index 0 as no choice and then uses txtReferal.
                        lstReferal.Items.AddRange(Settings.Current.Referrals.Split('|').Where(a => !string.IsNullOrWhiteSpace(a)).Select(v => new ListItem(v)).ToArray());
                    }
                }
            }
            // Runs on every request after click handlers, so the box always shows the order's
            // stored notes.
            txtComment.Text = _order.Notes;

            // Shipping is offered only if the order can be shipped and at least one transport
            // schedule allows shipping or local shipping.
            if(sectionShipping!=null)sectionShipping.Visible = _order.CanBeShipped && TransportSchedule.All.Any(t => t.ShippedCanBe || t.CanShippedLocal);
            AddTrackingCode(_order);
            if(!Settings.Current.CanCreateAccount)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "_DisableSelfRegister", $"var _DisableSelfRegister = true;", true);
            }
        }
        /// <summary>
        /// Emits a gtag begin_checkout event. Any failure is logged and swallowed so tracking can't
        /// break the checkout page.
        /// </summary>
        private void AddTrackingCode(InternetOrder order)
        {
            try
            {
                Settings set = Settings.Current;
                if (set.IsGoogleConfigured)
                {
                    // The total is formatted with the invariant culture, so 12.5 renders as 12.5
                    // and not 12,5 under a French culture. The coupon is the first promo code, or
                    // empty when there are none.
                    ClientScript.RegisterStartupScript(this.GetType(), "begin_checkout", $@"gtag(""event"", ""begin_checkout"", {{
    value: {order.Total.ToString(System.Globalization.CultureInfo.InvariantCulture)},
    currency: '{order.Currency}',
    coupon: ""{order.PromoCodes?.FirstOrDefault()}"",
    items: {Util.SerializedJsonNoDefault(Google.GoogleProductList.GetGoogleProducts(order, Db.Categories, set.LangDefault))}
}});", true);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("AddTrackingCode", ex);
            }
        }
        /// <summary>
        /// Copies the customer's stored text fields into the form. Country and province come from
        /// the properties below instead.
        /// </summary>
        private void BindUserInformation()
        {
            var customer = _order.Customer;
            if (customer != null)
            {
                fname.Text = customer.FirstName;
                lname.Text = customer.LastName;
                phone.Text = customer.Phone;
                if (txtCell!=null)txtCell.Text = customer.Cell;
                txtAddress1.Text = customer.Address1;
                if (txtAddress2!=null)txtAddress2.Text = customer.Address2;
                txtCity.Text = customer.City;
                zip.Text = customer.PostalCode;

                txtShipAddress1.Text = customer.ShipAddress1;
                if (txtShipAddress2 != null) txtShipAddress2.Text = customer.ShipAddress2;
                txtShipCity.Text = customer.ShipCity;
                txtShipPostalCode.Text = customer.ShipPostalCode;
                email.Text = customer.Email;
            }
        }
        /// <summary>
        /// Raw posted dropdown values win. Otherwise, for example on a first GET, the order's
        /// billing or shipping address supplies the code.
        /// </summary>
        protected string Country
        {
            get { return Request.Form["lstCountry"] ?? _order.GetBillingAddress().CountryCode; }
        }
        protected string ShipCountry
        {
            get { return Request.Form["lstShipCountry"] ?? _order.GetShippingAddress().CountryCode; }
        }
        protected string Province
        {
            get { return Request.Form["lstProvince"] ?? _order.GetBillingAddress().RegionCode; }
        }
        protected string ShipProvince
        {
            get { return Request.Form["lstShipProvince"] ?? _order.GetShippingAddress().RegionCode; }
        }
        /// <summary>
        /// Fails when any page validator failed or when the order is no longer IN_CART. A blank
        /// billing country defaults to CA and Canada, and a blank Canadian region defaults to the
        /// Customer default province.
        /// </summary>
        private bool ValidateOrder()
        {            
            if(!IsValid)
            {
                return false;
            }
            var adr = _order.GetBillingAddress();
            if (string.IsNullOrWhiteSpace(adr.CountryCode))
            {
                adr.CountryCode = "CA";
                adr.Country = "Canada";
            }
            if (adr.CountryCode == "CA" && string.IsNullOrWhiteSpace(adr.RegionCode))
            {
                adr.RegionCode = Pos.Shared.Customer.DefaultProvinceCode;
                adr.Region = Pos.Shared.Customer.DefaultProvince;
            }
            if (_order.Status != InternetOrderStatus.IN_CART)
            {
                return false;
            }
            return true;
        }
        protected void cmdComplete_Click(object sender, EventArgs e)
        {
            if (!ValidateOrder())
            {
                return;
            }
            try
            {
                _order.SourceWeb = true;
                _order.HasShippingAddress = radShippingAddressDifferent.Checked;
                string email = this.email.Text.Trim();
                var customer = _order.Customer;
                var exist = Db.Customers.GetByEmail(email);
                // The typed email belongs to a customer other than the order's. This is allowed
                // only when that customer is the logged-in user. Their record then takes the
                // order's region and country and becomes the order's customer.
                if (exist != null && (customer==null || exist.Id!=customer.Id))
                {
                    if (!SessionVariable.IsLogged || SessionVariable.CurrentCustomerId != exist.Id)
                    {
                        UserMessage.AddMessage(MsgCategory.Warning, string.Format(Translation.GetText("EmailInUseText"), email));
                        return;
                    }
                    var adr = _order.GetBillingAddress();
                    exist.Province = adr.Region;
                    exist.ProvinceCode = adr.RegionCode;
                    exist.Country = adr.Country;
                    exist.CountryCode = adr.CountryCode;
                    if (_order.HasShippingAddress == true)
                    {
                        var shipAdr = _order.GetShippingAddress();
                        exist.ShipProvince = shipAdr.Region;
                        exist.ShipProvinceCode = shipAdr.RegionCode;
                        exist.ShipCountry = shipAdr.Country;
                        exist.ShipCountryCode = shipAdr.CountryCode;
                    }
                    customer = exist;
                    _order.IdCustomer = exist.Id;
                }
                // A new customer starts from the order's current addresses before the form fields
                // overwrite parts of them.
                if (customer == null)
                {
                    customer = new Customer();
                    customer.SetShippingAddress(_order.ShippingAddress);
                    customer.SetBillingAddress(_order.BillingAddress);
                }

                customer.Email = email;                
                customer.FirstName = fname.Text.Trim();
                customer.LastName = lname.Text.Trim();
                customer.Phone = phone.Text.Trim();
                if(txtCell!=null)customer.Cell = txtCell.Text.Trim();
                customer.Address1 = txtAddress1.Text;
                if(txtAddress2!=null)customer.Address2 = txtAddress2.Text;
                customer.City = txtCity.Text;
                customer.PostalCode = zip.Text;
                // The billing address is rebuilt from the customer after the form copy, so it
                // reflects the typed values.
                _order.BillingAddress = customer.GetBillingAddress();

                // Shipping fields are copied from the form even when "same address" is chosen.
                // IsShipAddressDifferent records which radio was checked.
                var shippingAddress = _order.GetShippingAddress();
                shippingAddress.Street1 = txtShipAddress1.Text;
                if(txtShipAddress2!=null)shippingAddress.Street2 = txtShipAddress2.Text;
                shippingAddress.Locality = txtShipCity.Text;
                shippingAddress.PostalCode = txtShipPostalCode.Text;
                customer.IsShipAddressDifferent = _order.HasShippingAddress.GetValueOrDefault();
                customer.SetShippingAddress(shippingAddress);

                if(Settings.Current.EnableReferrals && divReferral!=null && string.IsNullOrEmpty(customer.Source))
                {
                    // Source is written only once; a list pick other than index 0 wins over the
                    // free-text box.
                    customer.Source = lstReferal.SelectedIndex > 0 ? lstReferal.SelectedItem.Text : txtReferal.Text;
                }

                // A referrer moves from the order only to a customer without one that is new (Id
                // 0) or was created less than 7 days ago. Example: created 3 days ago gives
                // DateCreated+7 in the future, so it's set.
                if (_order.IdReferrer != 0 && customer.IdReferrer == 0)
                {
                    if (customer.Id == 0 || customer.DateCreated.AddDays(7) > DateTime.Now)
                        customer.IdReferrer = _order.IdReferrer;
                }
                customer.Lang = Translation.Lang;
                if (!string.IsNullOrWhiteSpace(_order.Carrier))
                    customer.Carrier = _order.Carrier;
                if(!string.IsNullOrWhiteSpace(_order.CarrierClientId))
                    customer.CarrierClientId = _order.CarrierClientId;
                
                // A password is set only when the confirm box is filled and the customer has none.
                // It is stored as the MD5 hash of the trimmed text.
                if (!string.IsNullOrWhiteSpace(txtPasswordConfirm?.Text) && string.IsNullOrWhiteSpace(customer.Password))
                {
                    customer.Password = UtilCrypto.ComputeMd5(txtPasswordConfirm.Text.Trim());
                }
                // The customer is saved before the disabled check, so a disabled account's details
                // are still stored while the order is left unchanged.
                customer.Save();
                if (customer.Disabled)
                {
                    UserMessage.AddMessage(MsgCategory.Warning, Translation.GetText("AccountDisabled"));
                    return;
                }
                // An order that already has a customer id keeps it.
                if (_order.IdCustomer == 0)
                {
                    _order.IdCustomer = customer.Id;
                }

                _order.Notes = txtComment.Text;
                _order.Save("Caisse");

                // Lets a later visit to this page prefill the form from the customer.
                SessionVariable.CanDisplayPersonalInfo = true;

                // Response.Redirect ends the response with a ThreadAbortException; the empty catch
                // below keeps that from being logged as an error.
                Response.Redirect(OnlineCart.GetPaymentPage());
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception caught)
            {
                ExceptionLog.Log("error in confirm order", caught);
                // Other errors are logged and their message is shown to the user.
                UserMessage.AddMessage(MsgCategory.Warning, caught.Message);
            }
        }
    }
}
