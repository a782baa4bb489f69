using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pos.Shared
{
    /// <summary>
    /// The accounting export (private setting AccountingSetting, in JSON): the accounts the journal
    /// (admin/AcombaReport.aspx) posts to. An account's name may hold {0}, the store's name.
    /// </summary>
    public class AccountingSetting
    {
        public static AccountingSetting Current => JsonConvert.DeserializeObject<AccountingSetting>(Settings.Current.GetPrivate("AccountingSetting") ?? "{}");

        public AccountingPlatform Platform { get; set; }

        public string AccountSales { get; set; }
        public string AccountSalesOnline { get; set; }
        public string AccountGiftCard { get; set; }
        /// <summary>Where the gift cards sold but not activated (or activated but not sold) go; the gift cards' account when empty.</summary>
        public string AccountGiftCardAjustement { get; set; }
        public string AccountSecurityDeposit { get; set; }
        public string AccountPreparationFee { get; set; }
        public string AccountShipping { get; set; }
        public string AccountTPS { get; set; }
        public string AccountTVQ { get; set; }
        /// <summary>The taxes go to the account of their tax code (AccountByTaxCode) rather than to TPS and TVQ.</summary>
        public bool TaxesByProvinces { get; set; }
        /// <summary>The sales go to the account of their root department (AccountByCategories) rather than to in-store and online sales.</summary>
        public bool SalesByDepartement { get; set; }
        public List<AccountByTaxeCode> AccountByTaxCode { get; set; }
        public List<AccountByCategory> AccountByCategories { get; set; }
        /// <summary>The account of each payment method.</summary>
        public List<PaimentMapping> Paiements { get; set; } = new List<PaimentMapping>();

        /// <summary>What the account of a tax code holds: the taxes on sales or on purchases, or one of the two taxes.</summary>
        public enum TaxScope
        {
            Sales,
            PurchaseOrder,
            Tax1,
            Tax2,
        }

        /// <summary>The account of a tax code for a scope.</summary>
        public class AccountByTaxeCode
        {
            public AccountByTaxeCode()
            {
            }

            public AccountByTaxeCode(Tax tax, TaxScope scope)
            {
                TaxCode = tax.TaxCode;
                Title = tax.Name;
                Scope = scope;
            }

            public char TaxCode { get; set; }
            public TaxScope Scope { get; set; }
            public string Title { get; set; }
            public string Account { get; set; }
        }

        /// <summary>The account of the sales of a root department.</summary>
        public class AccountByCategory
        {
            public int IdCategory { get; set; }
            public string Account { get; set; }
        }

        /// <summary>The account of a payment method; methods of one Group (not 0) make one entry, SeparateEntry gives each invoice its own.</summary>
        public class PaimentMapping
        {
            public PaymentMethod Method { get; set; }
            public string Account { get; set; }
            public int Group { get; set; }
            public bool SeparateEntry { get; set; }
        }
    }
}
