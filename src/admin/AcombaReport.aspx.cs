/*
 * Builds accounting journal entries (debits and credits per account) for each active store and
 * each day in a date range, then hands them to the page's script as the variable _reports.
 * Page_Load reads the range and calls GetReportForDay once per day, which calls GetReportForStore
 * once per store. That method totals transaction lines, taxes, fees, gift cards and payments, and
 * records each amount through AddEntry. A report is appended to the shared _reports list only if
 * it has entries. With oneEntry, the daily reports are then merged into one report per store,
 * netting debit against credit for each account and description.
 */
using Oblelor;
using Oblelor.Admin.Api.Reports;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace WebSite.Admin
{
    public class Acomba : AdminPage
    {
        /// <summary>
        /// Default range used both by the redirect and when reading the dates, so the two steps
        /// agree on the period.
        /// </summary>
        public const AdminReportDefaultTimeFrame TimeFrame = AdminReportDefaultTimeFrame.PreviousWeek;
        /// <summary>
        /// Set in Page_Load before any report is built; it is only read when sales are split by
        /// department.
        /// </summary>
        bool _GroupSameAccount;
        protected ucDateRangePicker ucDateRangePicker;
        protected void Page_Load(object sender, EventArgs e)
        {
            AdminReportUtil.RedirectToDefaultDateIfNeeded(Context, TimeFrame);
            _GroupSameAccount = Context.Request.QueryString["GroupSameAccount"].StrToBool();

            DateTime from, to;
            AdminReportUtil.GetDateFromTo(Context, out from, out to, TimeFrame, true);

            // The end date is exclusive: with from on the 1st and to on the 8th, seven daily
            // passes run.
            for (DateTime date = from; date < to; date = date.AddDays(1))
                GetReportForDay(date);

            bool oneEntry = Context.Request.QueryString["oneEntry"].StrToBool();
            // Merging needs more than one report; a single report is sent as is, and no
            // missing-account message is raised for it.
            if (oneEntry && _reports.Count > 1)
            {
                List<AccountingReport> list = _reports;
                _reports = new List<AccountingReport>();
                // Reports built without a store name (single-store mode) have a null Store, so
                // GroupBy puts them all in one group.
                foreach (var perStore in list.GroupBy(r => r.Store))
                {
                    AccountingReport reportAll = new AccountingReport();
                    // Reports were appended in date order, so the last one in the group carries
                    // the latest day, and the merged report takes that date.
                    var last = perStore.LastOrDefault();
                    reportAll.Date = last.Date;
                    reportAll.Store = perStore.Key;

                    Dictionary<string, AccountingReport.ReportDebitCredit> all = new Dictionary<string, AccountingReport.ReportDebitCredit>();
                    foreach (AccountingReport report in perStore)
                        foreach (AccountingReport.ReportDebitCredit entry in report.Entries)
                        {
                            // Entries without an account are reported to the user and left out of
                            // the merged report, with one message per occurrence.
                            if (entry.AccountName == null)
                            {
                                UserMessage.AddMessage(MsgCategory.Error, "Les ventes dans la catégorie " + entry.Description + " n'ont pas de compte configuré", "Configuration requise", "/Admin/AccountingIntegration.aspx", "configuration des comptes");
                                continue;
                            }

                            AccountingReport.ReportDebitCredit reportEntry;
                            // The key pairs account and description, so one account with two
                            // descriptions stays as two merged lines.
                            string key = entry.AccountName + " " + entry.Description;
                            // The first occurrence is stored as a clone and later ones are added
                            // into that clone.
                            if (!all.TryGetValue(key, out reportEntry))
                                all.Add(key, entry.Clone());
                            else
                            {
                                reportEntry.Debit += entry.Debit;
                                reportEntry.Credit += entry.Credit;
                                // Leaves only the net side: Debit 30 with Credit 100 becomes
                                // Credit 70 and Debit 0; Debit 100 with Credit 30 becomes Debit 70
                                // and Credit 0.
                                if (reportEntry.Debit != 0 && reportEntry.Credit != 0)
                                {
                                    if (reportEntry.Debit <= reportEntry.Credit)
                                    {
                                        reportEntry.Credit -= reportEntry.Debit;
                                        reportEntry.Debit = 0;
                                    }
                                    else
                                    {
                                        reportEntry.Debit -= reportEntry.Credit;
                                        reportEntry.Credit = 0;
                                    }
                                }
                            }
                        }
                    // Merged lines are sorted by account name only.
                    reportAll.Entries = all.Values.OrderBy(en => en.AccountName).ToList();
                    _reports.Add(reportAll);
                }
            }
            // The list is registered whether or not it was merged; it is empty when no store had
            // any entry.
            UtilWeb.RegisterJavascriptVariable(this, "_reports", _reports);
        }
        /// <summary>
        /// Shared accumulator: filled by GetReportForStore and replaced by the merged list in
        /// Page_Load.
        /// </summary>
        List<AccountingReport> _reports = new List<AccountingReport>();

        void GetReportForDay(DateTime date)
        {
            foreach (var store in Db.Stores.ActiveStores)
                GetReportForStore(date, store);
        }

        /// <summary>
        /// Builds one store's report for one day. Sales, taxes, fees, deposits and gift card
        /// activations are recorded as credits, and payments as debits. Negative totals switch side
        /// inside AddEntry.
        /// </summary>
        void GetReportForStore(DateTime date, Store store, Transaction singleTransaction = null)
        {
            AccountingReport report = new AccountingReport();
            AccountingSetting settings = AccountingSetting.Current;
            // Null accounts become empty strings because they are later passed to string.Format as
            // the format, which throws on null.
            if (settings.AccountGiftCard == null)
                settings.AccountGiftCard = string.Empty;
            if (settings.AccountSales == null)
                settings.AccountSales = string.Empty;

            report.Date = date;
            // The store name is set only with several stores, so Identifier and the oneEntry
            // grouping see a null Store otherwise.
            if (DatabaseInterface.IsMultipleStore)
                report.Store = store.Name;

            List<AccountingReport.ReportDebitCredit> entries = report.Entries;
            var list = GetAllTransactions(date, store);
            decimal sales = 0;
            decimal salesOnline = 0;
            decimal totalTPS = 0;
            decimal totalTVQ = 0;
            decimal totalPreparationFee = 0;
            decimal totalShippingFee = 0;
            decimal totalSecurityDeposit = 0;
            decimal totalAmountGiftcard = 0;
            Dictionary<int, decimal> salesPerCategories = new Dictionary<int, decimal>();
            // When taxes are split by province, there is one running total per configured tax-code
            // account.
            List<AccountByTaxeCodeAmount> amountByTaxeCode = new List<AccountByTaxeCodeAmount>();
            if (settings.TaxesByProvinces)
            {
                foreach (var account in settings.AccountByTaxCode)
                    amountByTaxeCode.Add(new AccountByTaxeCodeAmount() { AccountByTaxeCode = account });
            }

            foreach (var t in list)
            {
                // Starts from the payment total and is reduced below to the net sales of the
                // transaction.
                decimal salesDay = t.Payment.Total;
                decimal tax1 = t.Tax1;
                decimal tax2 = t.Tax2;
                decimal prepFee = t.PreparationFee;
                decimal shippingFee = t.ShippingCost;
                decimal securityDeposit = 0;
                t.LoadLines();
                foreach (TransactionLine line in t.Lines)
                {
                    Product p = line.Product;
                    decimal sub = line.SubTotal;
                    // Gift card sales are taken out of sales and tallied apart, so they can be
                    // compared with the cards actually activated.
                    if (p?.IsGiftCard == true)
                    {
                        totalAmountGiftcard += sub;
                        salesDay -= sub; // Enlever la vente des cartes cadeaux
                    }
                    else if (p?.Code == "DepotSecurite")
                    {
                        securityDeposit += sub;
                    }
                    else if (settings.SalesByDepartement)
                    {
                        // Lines with no product, or whose root category is not a top-level product
                        // category, are totalled under key 0.
                        int idCategory = p?.IdCategoryRoot ?? 0;
                        Category c = Db.Categories.Get(idCategory);
                        if (c == null || c.Type != CategoryType.Product || c.IdParent != Oblelor.Database.DatabaseCategory.IdRoot)
                            idCategory = 0;
                        salesPerCategories.AddToDictionary(idCategory, sub);
                    }
                }

                // Deposits used on this transaction lower the deposit figure, which can go
                // negative and then posts as a debit.
                securityDeposit -= t.Ext.SecurityDepositUsed;
                // Example: total 120, tax1 5, tax2 10, fees 0, deposit 0 and 10 paid with points
                // gives 120 − (15 − 10) = 115, so the points amount is added back.
                salesDay -= tax1 + tax2 + prepFee + shippingFee + securityDeposit - t.AmountPayWithPoints;
                if (settings.TaxesByProvinces)
                {
                    // An unknown tax code is replaced on the transaction itself by the default
                    // before matching accounts.
                    if (Tax.Cache(t.TaxCode) == null)
                        t.TaxCode = Transaction.DefautTax;

                    // Looks for the Tax1 account of this tax code, and otherwise uses the first
                    // configured account.
                    var tpsAmount = amountByTaxeCode.FirstOrDefault(tax => tax.AccountByTaxeCode.Scope == AccountingSetting.TaxScope.Tax1 && tax.AccountByTaxeCode.TaxCode == t.TaxCode);
                    if (tpsAmount == null)
                        tpsAmount = amountByTaxeCode.FirstOrDefault();
                    tpsAmount.Amount += tax1;

                    var tvqAmount = amountByTaxeCode.FirstOrDefault(tax => tax.AccountByTaxeCode.Scope == AccountingSetting.TaxScope.Tax2 && tax.AccountByTaxeCode.TaxCode == t.TaxCode);
                    if (tvqAmount == null)
                        tvqAmount = amountByTaxeCode.FirstOrDefault();
                    tvqAmount.Amount += tax2;
                }
                else
                {
                    totalTPS += tax1;
                    totalTVQ += tax2;
                }
                totalPreparationFee += prepFee;
                totalShippingFee += shippingFee;
                totalSecurityDeposit += securityDeposit;
                // By department, salesDay is not used; department totals come from the line
                // subtotals collected above.
                if (!settings.SalesByDepartement)
                {
                    if (t.IsWeb)
                        salesOnline += salesDay;
                    else
                        sales += salesDay;
                }
            }

            decimal totalGiftCardActivated = 0;
            // The gift card payment mapping supplies the account, and SeparateEntry chooses one
            // credit per card or a single total.
            AccountingSetting.PaimentMapping giftCardSetting = settings.Paiements.FirstOrDefault(p => p.Method == PaymentMethod.GiftCard);
            foreach (var t in list.Where(t => t.Payment.GiftToActivate != null && t.Payment.GiftToActivate.Count > 0))
            {
                foreach (var gift in t.Payment.GiftToActivate)
                {
                    // Each amount is rounded to cents, away from zero, before it is summed, so the
                    // total matches the per-card entries (10.005 becomes 10.01).
                    gift.Amount = Math.Round(gift.Amount, 2, MidpointRounding.AwayFromZero);
                    totalGiftCardActivated += gift.Amount;
                    if (giftCardSetting?.SeparateEntry == true)
                    {
                        if (string.IsNullOrWhiteSpace(giftCardSetting.Account))
                        {
                            UserMessage.AddMessage(MsgCategory.Error, "Le compte pour les cartes cadeaux n'a pas été configuré");
                            // Returning here skips the rest, so this store and day are never added
                            // to _reports.
                            return;
                        }

                        AddEntry(entries, false, gift.Amount, string.Format(giftCardSetting.Account, store.Name), "Carte cadeau activée #" + gift.Number);
                    }
                }
            }

            if (giftCardSetting != null && !giftCardSetting.SeparateEntry)
            {
                if (string.IsNullOrWhiteSpace(giftCardSetting.Account))
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Le compte pour les cartes cadeaux n'a pas été configuré");
                    return;
                }
                AddEntry(entries, false, totalGiftCardActivated, string.Format(giftCardSetting.Account, store.Name), "Cartes cadeaux activées");
            }
            // Posts the gap between gift cards sold and cards activated. The account is the
            // adjustment account, then the gift card payment account, then AccountGiftCard.
            // Example: sold 50, activated 30 gives a credit of 20, and a negative gap becomes a
            // debit.
            if (totalGiftCardActivated != totalAmountGiftcard)
            {
                AddEntry(entries, false, totalAmountGiftcard - totalGiftCardActivated, string.Format(settings.AccountGiftCardAjustement ?? giftCardSetting?.Account ?? settings.AccountGiftCard, store.Name), "Cartes cadeaux activées non payé");
            }
            if (settings.SalesByDepartement)
            {
                foreach (var kv in salesPerCategories)
                {
                    string accountingAccountName = settings.AccountByCategories?.FirstOrDefault(c => c.IdCategory == kv.Key)?.Account;
                    string title = Db.Categories.Get(kv.Key)?.Title;
                    AccountingReport.ReportDebitCredit sameAccount = null;
                    // With grouping, sales join an entry already in the list with the same
                    // account, which may be a gift card entry, and the category title is appended
                    // to its description.
                    if (accountingAccountName != null && _GroupSameAccount)
                    {
                        sameAccount = entries.FirstOrDefault(e => e.AccountName == accountingAccountName);
                        if(sameAccount != null)
                        {
                            sameAccount.Credit += kv.Value;
                            sameAccount.Description += ", " + title;
                        }
                    }
                    if(sameAccount == null)
                        AddEntry(entries, false, kv.Value, accountingAccountName, "Ventes - " + title);
                }
            }
            else
            {
                // Unlike AccountSales, the online account is used as is, without the store name
                // formatted in.
                AddEntry(entries, false, salesOnline, settings.AccountSalesOnline, "Ventes Internet - " + store.Name);
                AddEntry(entries, false, sales, string.Format(settings.AccountSales, store.Name), "Ventes - " + store.Name);
            }

            AddEntry(entries, false, totalSecurityDeposit, settings.AccountSecurityDeposit, "Dépôt de sécurité - " + store.Name);
            AddEntry(entries, false, totalPreparationFee, settings.AccountPreparationFee, Translation.GetText("PreparationFee"));
            AddEntry(entries, false, totalShippingFee, settings.AccountShipping, "Poste facturée");
            if (settings.TaxesByProvinces)
            {
                foreach (var tax in amountByTaxeCode)
                    AddEntry(entries, false, tax.Amount, tax.AccountByTaxeCode.Account, tax.AccountByTaxeCode.Title);
            }
            else
            {
                AddEntry(entries, false, totalTPS, settings.AccountTPS, "TPS sur ventes");
                AddEntry(entries, false, totalTVQ, settings.AccountTVQ, "TVQ sur ventes");
            }

            // Mappings that share a non-zero Group post one debit, to the first mapping's account,
            // with a description such as "Method1 + Method2".
            var mapPerGroup = settings.Paiements.Where(s => s.Group != 0).GroupBy(s => s.Group);
            foreach (var map in mapPerGroup)
            {
                decimal amount = 0;
                foreach (AccountingSetting.PaimentMapping m in map)
                {
                    amount += GetSumOfPaymentWith(list, m.Method);
                }
                AddEntry(entries, true, amount, map.First().Account, string.Join(" + ", map.Select(s => s.Method.ToString())));
            }

            foreach (AccountingSetting.PaimentMapping setting in settings.Paiements.Where(s => s.Group == 0 && !s.SeparateEntry))
            {
                AddEntry(entries, true, GetSumOfPaymentWith(list, setting.Method), setting.Account, PaymentModeUtil.ToString(setting.Method));
            }

            // Separate mappings post one debit per transaction that used the method, each
            // described by invoice and customer.
            foreach (AccountingSetting.PaimentMapping setting in settings.Paiements.Where(s => s.Group == 0 && s.SeparateEntry))
            {
                foreach (Transaction t in list.Where(t => t.Payment.Get(setting.Method) != 0))
                {
                    AddEntry(entries, true, t.Payment.Get(setting.Method), setting.Account, GetDescription(t.Id, setting.Method, t.IdCustomer));
                }
            }

            // A day with only zero amounts produces no report.
            if (report.Entries.Count > 0)
                _reports.Add(report);
        }

        private static List<Transaction> GetAllTransactions(DateTime date, Store store)
        {
            int idStore = store.Id;
            // Regular transactions of this store from midnight of the day up to midnight of the
            // next day.
            var list = Transaction.Find(0, new[] { idStore }, null, 0, 0, null, date, date.AddDays(1), 0, TransactionType.Regular, -1, 0, null, 0, null);
            return list;
        }

        /// <summary>
        /// Cash always returns 0 because DebitOrCredit already adds the cash amount. PointReward
        /// totals the amount paid with points, not the payment entry.
        /// </summary>
        private decimal GetSumOfPaymentWith(IList<Transaction> transactions, PaymentMethod method)
        {
            if (method == PaymentMethod.Cash)
                return 0;

            decimal sum = 0;
            if (method == PaymentMethod.DebitOrCredit)
                sum += transactions.Sum(t => t.Payment.Get(method)) + transactions.Sum(t => t.Payment.Get(PaymentMethod.Cash));
            else if (method == PaymentMethod.PointReward)
                sum += transactions.Sum(t => t.AmountPayWithPoints);
            else
                sum += transactions.Sum(t => t.Payment.Get(method));

            return sum;
        }

        /// <summary>
        /// Zero amounts are skipped. A negative amount switches side: a credit of −20 is recorded
        /// as a debit of 20.
        /// </summary>
        void AddEntry(List<AccountingReport.ReportDebitCredit> entries, bool debit, decimal amount, string accountName, string description)
        {
            if (amount == 0)
                return;

            var a = new AccountingReport.ReportDebitCredit() { AccountName = accountName, Description = description };
            if (amount < 0)
            {
                amount = -amount;
                debit = !debit;
            }
            if (debit)
                a.Debit = amount;
            else
                a.Credit = amount;

            entries.Add(a);
        }

        private string GetDescription(int invoiceNumber, PaymentMethod paymentMode, int idCustomer)
        {
            // An id with no matching customer keeps "[Client #id]". A found customer's name is cut
            // to 31 characters, and a blank name becomes "Client #id (sans nom)".
            string customerName = idCustomer == 0 ? "NOM INCONNU" : "[Client #" + idCustomer + "]";
            if (idCustomer != 0)
            {
                var customer = Db.Customers.Get(idCustomer);
                if (customer != null)
                {
                    customerName = customer.Name;
                    if (customerName.Length > 31)
                        customerName = customerName.Substring(0, 31);
                    if (string.IsNullOrWhiteSpace(customerName))
                        customerName = string.Format("Client #{0} (sans nom)", customer.Id);
                }
            }

            // The payment mode is written with the enum's name, and the whole text is cut to 40
            // characters.
            string description = string.Format("Facture #{0} {1} {2}", invoiceNumber, paymentMode, customerName);
            if (description.Length > 40)
                description = description.Substring(0, 40);
            return description;
        }

        /// <summary>
        /// Pairs a tax-code account with the running tax total posted to it.
        /// </summary>
        public class AccountByTaxeCodeAmount
        {
            public AccountingSetting.AccountByTaxeCode AccountByTaxeCode;
            public decimal Amount;
        }
    }

    public class AccountingReport
    {
        public DateTime Date;
        public string Store;
        /// <summary>
        /// Short date in the current culture, prefixed by the store name when one is set.
        /// </summary>
        public string Identifier
        {
            get
            {
                string identifier = Date.ToString("d");
                if (Store != null)
                    identifier = Store + " " + identifier;
                return identifier;
            }
        }
        public List<ReportDebitCredit> Entries = new List<ReportDebitCredit>();

        /// <summary>
        /// Member order fixes the order of the fields when these entries are serialized as a data
        /// contract.
        /// </summary>
        [DataContract]
        public class ReportDebitCredit
        {
            [DataMember(Order = 1)]
            public string AccountName;
            [DataMember(Order = 2)]
            public decimal Debit;
            [DataMember(Order = 3)]
            public decimal Credit;
            [DataMember(Order = 4)]
            public string Description;
        }
    }
}
