/*
 * Prepares the values that a PayPal payment page through Braintree needs. Page_Load copies the
 * session order's total and the customer's address into protected fields for the markup. It then
 * fetches a Braintree client token and serializes the address to JSON. Env and Lang tell the
 * client script which environment and language to use.
 */
using Newtonsoft.Json;
using System;
using System.Web;

namespace WebSite
{
    public partial class PayPalButton : System.Web.UI.Page
    {
        protected string CustomerAddressComplete;
        protected string ClientToken;
        protected string Amount;
        protected string CustomerName;
        protected string CustomerAddress;
        protected string CustomerCity;
        protected string CustomerZip;
        protected string CustomerProvince;
        protected string CustomerProvinceCode;
        protected string CustomerCountry;
        protected string CustomerCountryCode;
        protected string CustomerPhone;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                var order = SessionVariable.CurrentOrder;

                // The amount is the order's total still to be paid, converted to text by a shared
                // helper.
                Amount = Pos.Shared.Util.DecimalToString(order.TotalToPaid, false);

                var customer = order.Customer;
                CustomerName = customer.Name;
                CustomerAddress = customer.Address1;
                CustomerCity = customer.City;
                CustomerZip = customer.PostalCode;
                CustomerProvince = customer.Province;
                // A blank province name or code is replaced by the shop defaults, so the address
                // sent to the payment client always has a state value.
                if (string.IsNullOrWhiteSpace(CustomerProvince))
                {
                    CustomerProvince = Pos.Shared.Customer.DefaultProvince;
                }
                CustomerProvinceCode = customer.ProvinceCode;
                if (string.IsNullOrWhiteSpace(CustomerProvinceCode))
                {
                    CustomerProvinceCode = Pos.Shared.Customer.DefaultProvinceCode;
                }
                CustomerCountry = customer.Country;
                CustomerCountryCode = customer.CountryCode;
                CustomerPhone = Pos.Shared.Util.PhoneNormalized(customer.Phone);

                ClientToken = BrainTreeWrapper.GetClientToken(order);

                var customerAddress = new
                {
                    name = CustomerName,
                    address1 = CustomerAddress,
                    city = CustomerCity,
                    countryCodeAlpha2 = CustomerCountryCode,
                    postalCode = CustomerZip,
                    state = CustomerProvinceCode,
                    phone = CustomerPhone
                };
                // The JSON keys follow Braintree's address field names, for example
                // countryCodeAlpha2 and postalCode, so the client script can pass the object
                // through unchanged.
                CustomerAddressComplete = JsonConvert.SerializeObject(customerAddress);
            }
            catch (Exception ex)
            {
                // Any failure is logged and its message is written into the response. Fields
                // assigned before the failure keep their values, and the rest stay null.
                ExceptionLog.Log("PayPalButton", ex);
                Response.Write(ex.Message);
            }
        }

        protected bool IsSandBox
        {
            get
            {
                // Sandbox mode is chosen when the stored PayPal API password contains the marker
                // $sandbox$. Otherwise the page targets production.
                return Pos.Shared.Settings.Current.PayPalApiPassword.Contains("$sandbox$");
            }
        }

        protected string Env
        {
            get
            {
                if (IsSandBox)
                {
                    return "sandbox";
                }
                return "production";
            }
        }

        protected string Lang
        {
            get
            {
                return Pos.Shared.Translation.Lang;
            }
        }
    }
}
