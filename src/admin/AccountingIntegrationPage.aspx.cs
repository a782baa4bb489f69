/*
 * Prepares the accounting settings page. Page_Load makes sure every tax has one sales entry and
 * one purchase-order entry in the current settings, then publishes the settings, the selectable
 * payment methods and the top categories as JavaScript variables. AccountingIntegrationHandler
 * answers the api/AccountingIntegrationSetting route with a JSON AccountingIntegrationData object.
 */
using Newtonsoft.Json;
using Oblelor;
using Oblelor.Api;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Pos.Admin.Api.Reports;
using Oblelor.Admin.Api.Reports;
using static Pos.Shared.AccountingSetting;
using System.Web.Routing;

namespace WebSite.Admin
{
    public partial class AccountingIntegrationPage : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var s = AccountingSetting.Current;
            // The list is created when absent so the loop below can add to it.
            if (s.AccountByTaxCode == null)
                s.AccountByTaxCode = new List<AccountByTaxeCode>();

            foreach (var tax in Tax.Find())
            {
                // Missing entries are added per tax and scope and existing ones are kept, so each
                // tax ends with exactly its two scopes; nothing is saved here.
                var at = s.AccountByTaxCode.FirstOrDefault(t=>t.TaxCode == tax.TaxCode && t.Scope == TaxScope.Sales);
                if(at == null)
                    s.AccountByTaxCode.Add(new AccountByTaxeCode(tax, TaxScope.Sales));

                at = s.AccountByTaxCode.FirstOrDefault(t => t.TaxCode == tax.TaxCode && t.Scope == TaxScope.PurchaseOrder);
                if (at == null)
                    s.AccountByTaxCode.Add(new AccountByTaxeCode(tax, TaxScope.PurchaseOrder));
            }

            UtilWeb.RegisterJavascriptVariable(this, "_accountingSettings", s);            
            
            SessionVariable.EnsurePermission(Permission.AccountingSettings);

            #region Liste des méthodes de paiement

            var methods = new List<PaymentMethodIdName>();
            foreach (PaymentMethod method in Enum.GetValues(typeof(PaymentMethod)))
            {
                // Internal or online-only methods are skipped, and None is dropped just after.
                switch(method)
                {
                    case PaymentMethod.BankTransfertOut:
                    case PaymentMethod.Change:
                    case PaymentMethod.InternalCredit:
                    case PaymentMethod.Online_GiftCard:
                    case PaymentMethod.Online_SecurityDeposit:
                        continue;
                }

                if (method == PaymentMethod.None)
                    continue;

                // Each method is sent as its integer value with a display name.
                methods.Add(new PaymentMethodIdName(method, PaymentModeUtil.ToString(method)));
            }

            UtilWeb.RegisterJavascriptVariable(this, "_paymentMethodNames", methods);
            #endregion

            var categories = new List<IdCategoryName>();
            // Only the children of the root category are listed.
            foreach (var root in Db.Categories.GetRoot().GetChildren(true))
            {
                categories.Add(new IdCategoryName() { Id = root.Id, Title = root.Title });
            }

            UtilWeb.RegisterJavascriptVariable(this, "_categoriesName", categories);
        }

        /// <summary>
        /// Shape serialized for the page script.
        /// </summary>
        class IdCategoryName
        {
            public int Id;
            public string Title;
        }

        class PaymentMethodIdName
        {
            public int Id;
            public string Name;

            public PaymentMethodIdName(PaymentMethod method, string name)
            {
                // The enum is exposed as its integer value.
                Id = (int)method;
                Name = name;
            }
        }
    }

    public class AccountingIntegrationHandler : IHttpHandler, IAjaxHandler, IRouteHandler
    {
        public string HandlerPath
        {
            // Route path this handler answers.
            get { return "api/AccountingIntegrationSetting"; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/json";

            AdminReportUtil.GetDateFromTo(context, out var from, out var to, AdminReportDefaultTimeFrame.Today, true);

            AccountingIntegrationData data = new AccountingIntegrationData();

            context.Response.Write(JsonConvert.SerializeObject(data));
        }

        public class AccountingIntegrationData
        {
            public decimal Sales { get; set; }
            public decimal SalesOnline { get; set; }
            public decimal TPS { get; set; }
            public decimal TVQ { get; set; }
            public decimal Shipping { get; set; }
            public decimal GiftCard { get; set; }
            public decimal SecurityDeposit { get; set; }
            public decimal CreditNote { get; set; }
            /// <summary>
            /// Json.NET writes the enum keys as their names.
            /// </summary>
            public Dictionary<PaymentMethod, decimal> Paiements { get; set; }
        }



        #region IHttpHandler Members

        /// <summary>
        /// The handler has no instance fields, so the single instance returned by GetHttpHandler
        /// can serve every request.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        #endregion
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return this;
        }
    }
}
