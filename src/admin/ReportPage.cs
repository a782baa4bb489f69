/*
 * Builds the admin sales report page as one HTML string for a day, week, month, year or custom
 * date range, with an optional group and scope filter taken from the query string. Page_Load runs
 * only on the first request: it loads one Report plus its comparison-period data, then fills two
 * parallel lists holding one ReportForOneStore per accessible store and, for users who see every
 * store, an all-stores entry at the end. RenderReports, called later from the markup, walks those
 * lists under a lock to write each section. Every section opens with WriteSectionHeader, writes
 * rows through the WriteRowWithNumber overloads and DisplayValue, and closes with
 * WriteSectionFooter. The dropdown handlers only rewrite the query string and redirect.
 */
using Oblelor;
using Oblelor.Admin.Api.Reports;
using Oblelor.Database;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WebSite;


namespace WebSite.Admin
{
    public partial class ReportPage : AdminPage
    {
        /// <summary>
        /// Replaced in Page_Load by the computed report. On a postback Page_Load loads nothing, so
        /// the empty Report built in the constructor stays here while the event handlers redirect.
        /// </summary>
        public Report Report;

        /// <summary>
        /// Query-string keys shared by Page_Load, which reads them, and by the navigation links and
        /// dropdown handlers, which write them back into the URL.
        /// </summary>
        private const string QueryGroup = "idGroup";
        private const string QueryScope = "scope";
        private const string QueryDate = "date";

        /// <summary>
        /// Parallel to _reportsPrevious: index i of both lists is the same store, in the same order
        /// as the store columns WriteSectionHeader writes. When present, the all-stores report is
        /// the last entry.
        /// </summary>
        private readonly List<ReportForOneStore> _reports = new List<ReportForOneStore>();
        /// <summary>
        /// Comparison-period reports taken from Report.ComparaisonData. The WriteRowWithNumber
        /// overloads read them by index to show the up/down or amount-changed second line.
        /// </summary>
        private readonly List<ReportForOneStore> _reportsPrevious = new List<ReportForOneStore>();

        /// <summary>
        /// Although marked as flags, DisplayValue and WriteRowWithNumber only compare these values
        /// by equality, so each value picks one format and combined values are never tested.
        /// </summary>
        [Flags]
        public enum ReportDisplayOption
        {
            None = 0,
            Money = 1,
            NoFraction = 2,
            Number1 = 3,
            Smart = 4,
            AmountChanged = 5,
            PercentageUpDown = 6,
            Percentage = 10
        }

        /// <summary>
        /// Read by Page_Load for the page title of non-day reports.
        /// </summary>
        public String ReportTypeStr { get => Report.TypeStr; }

        /// <summary>
        /// The field holds a string literal, and the runtime interns literals, so every page
        /// instance locks the same object. RenderReports therefore renders one report at a time
        /// across the process.
        /// </summary>
        private  string LockReportPage = "LockReportPage";
        public ReportPage()
        {
            Report = new Report();
        }
       

        /// <summary>
        /// Any exception other than ThreadAbortException, including a bad "type" value that makes
        /// Enum.Parse throw, is logged and shown to the user as an error message instead of failing
        /// the page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Runs on every request, postbacks included, so the dropdown handlers see the
                // query-string date, or today when it is missing or cannot be parsed.
                _dateStart = Util.StrToDate(Request.QueryString[QueryDate], DateTime.Today);


                string reportTypeString = Request.QueryString["type"];

                // A missing "type" gives a day report. The value must match a ReportType member
                // name.
                ReportType type = ReportType.Day;
                if (reportTypeString != null) {
                    type = (ReportType)Enum.Parse(typeof(ReportType), reportTypeString);
                }


                // A range uses the date picker, while the other types step through periods with
                // the previous and next links instead.
                ucDateRangePicker1.Visible = type == ReportType.Range;
                lnkPrevious.Visible = lnkNext.Visible = type != ReportType.Range;
                divFilterBySalesType.Visible = !Settings.DisableWebSite;


                // Everything that loads data happens only on the first request. Postbacks come
                // from the dropdowns, whose handlers redirect to a new URL that is loaded fresh.
                if (!IsPostBack)
                {
                    // The week-start selector only appears on week reports, and the null check
                    // allows markup that has no such control.
                    if (divWeekSetting != null && type == ReportType.Week)
                    {
                        divWeekSetting.Visible = true;
                        lstStartOfWeek.SelectedValue = Pos.Shared.Settings.Current.ReportStartOfWeek.ToString();
                    }

                    // The empty first item makes index 0 mean "no group", which
                    // lstGroup_SelectedIndexChanged relies on to remove the query key.
                    lstGroup.Items.Add(String.Empty);
                    foreach (Oblelor.Group g in Db.Groups.Find())
                    {
                        lstGroup.Items.Add(new ListItem(g.Name, g.Id.ToString()));
                    }

                    // select corresponding value
                    string groupIdQuery = Request.QueryString[QueryGroup];
                    if (groupIdQuery != null)
                    {
                        lstGroup.SelectedValue = groupIdQuery;
                    }
                    // A missing or non-numeric group id becomes 0, which is passed on to the
                    // report as the group filter.
                    int groupId = Util.StrToInt(groupIdQuery, 0);
                    // select corresponding value
                    string reportScopeQuery = Request.QueryString[QueryScope];
                    if (reportScopeQuery != null)
                    {
                        // The scope is stored in the URL as the dropdown index, then cast directly
                        // to ReportScope on the next line, so the dropdown items must follow the
                        // enum order.
                        lstReportScope.SelectedIndex = Util.StrToInt(reportScopeQuery, 0);
                    }
                    ReportScope scope = (ReportScope)lstReportScope.SelectedIndex;

                    if (type == ReportType.Range)
                    {

                        // For a range, both dates come from the request context, with this month
                        // as the default when none are given.
                        AdminReportUtil.GetDateFromTo(Context, out _dateStart, out _dateTo, AdminReportDefaultTimeFrame.ThisMonth, true);
                        // Starting before today minus SummaryNbDaysAvailable days requires the
                        // old-reports permission. The same check is repeated in the other branch
                        // after the start date has been aligned to the period.
                        if (_dateStart < DateTime.Today.AddDays(-Pos.Shared.Settings.Current.SummaryNbDaysAvailable))
                        {
                            SessionVariable.EnsurePermission(Permission.AccessToOldReports);
                        }

                        Report = Report.ComputeReport(_dateStart, _dateTo, type, scope, groupId);

                    }
                    else
                    {
                        // calculate how many days, or many months or many year to update
                        _dateStart = Report.CalculateReportStartDate(_dateStart, type);

                        if (_dateStart < DateTime.Today.AddDays(-Pos.Shared.Settings.Current.SummaryNbDaysAvailable))
                        {
                            SessionVariable.EnsurePermission(Permission.AccessToOldReports);
                        }
                        // For a non-range type, the report is fetched by its aligned start date,
                        // whereas the range branch computes it from both bounds.
                        Report = Report.Get(_dateStart, type, scope, groupId);
                    }

                    // Inventory is only recomputed when the URL asks for it with
                    // CountInventory=true.
                    if (Request.QueryString["CountInventory"] == "true")
                    {
                        Report.ComputeCurrentInventory();
                    }

                    // The title shows one date for a day report, and otherwise the start date, the
                    // end date and the type name through format slots 0, 1 and 2.
                    if (Report.Type == ReportType.Day)
                    {
                        Page.Title = "Rapport du " + UtilWeb.DateToString(Report.DateStart);
                    }
                    else
                    {
                        Page.Title = string.Format("Rapport {2} du {0} au {1}", UtilWeb.DateToString(Report.DateStart), UtilWeb.DateToString(Report.DateEnd), ReportTypeStr);
                    }

                    // visual navigation
                    lnkPrevious.HRef = UtilUrl.AppendQueryString(Request.Url, QueryDate, UtilWeb.DateToStringAjax(Report.PreviousStartingDate), false);
                    // The next link only appears once the current period has ended before today.
                    // This overrides the visibility set earlier for non-range types.
                    lnkNext.Visible = Report.DateEnd < DateTime.Today && type != ReportType.Range;
                    if (lnkNext.Visible)
                    {
                        DateTime nextStart;
                        // For example, a week report starting on a Monday links to the following
                        // Monday. Day and any other type step one day, and months and years use
                        // calendar arithmetic.
                        switch (type)
                        {
                            case ReportType.Week:
                                nextStart = Report.DateStart.AddDays(7);
                                break;
                            case ReportType.Month:
                                nextStart = Report.DateStart.AddMonths(1);
                                break;
                            case ReportType.Year:
                                nextStart = Report.DateStart.AddYears(1);
                                break;
                            default:
                                nextStart = Report.DateStart.AddDays(1);
                                break;
                        }
                        lnkNext.HRef = UtilUrl.AppendQueryString(Request.Url, QueryDate, UtilWeb.DateToStringAjax(nextStart), false);
                    }

                    // These maintenance switches act on the already loaded report. They run before
                    // the per-store lists are built, so the lists reflect any recomputation.
                    if (Request.QueryString["Recompute"] == "true")
                    {
                        Report.RecomputeTransactions();
                        UserMessage.AddMessage(MsgCategory.Information, String.Format("Recalculer {0}", Report));
                    }
                    if (Request.QueryString["Save"] == "true")
                    {
                        Report.Save();
                        UserMessage.AddMessage(MsgCategory.Information, String.Format("Save {0}", Report));
                    }

                    // add report for each store
                    // for this one that has access
                    foreach (var store in DatabaseInterface.StoresWithAccess)
                    {
                        // Both lists are filled together so that current and comparison data stay
                        // aligned by index for every row writer.
                        _reports.Add(Report.GetReportForStore(store.Id));
                        _reportsPrevious.Add(Report.ComparaisonData.GetReportForStore(store.Id));
                    }
                    // for all store the user have access to
                    if (DatabaseInterface.IsMultipleStore && SessionVariable.HasAccessToAllStores)
                    {
                        // This is appended last and under the same condition that makes
                        // WriteSectionHeader add its Total column, so the extra cell lands under
                        // that heading.
                        _reports.Add(Report.GetReportForAllStores());
                        _reportsPrevious.Add(Report.ComparaisonData.GetReportForAllStores());
                    }

                    // add warning if data is live
                    if (Report.IsLive)
                    {
                        // The wording of the warning depends on whether the live period is a
                        // single day or a longer span.
                        if (type == ReportType.Day)
                        {
                            UserMessage.AddMessage(MsgCategory.Information, "Si d'autres ventes sont effectuées aujourd'hui les chiffres seront ajustés.", "Journée complétée?", null, null);
                        }
                        else
                        {
                            UserMessage.AddMessage(MsgCategory.Information, "Si d'autres ventes sont effectuées dans la période de temps les chiffres seront ajustés.", "Période de temps en cours!", null, null);
                        }
                    }
                }

            }
            catch (ThreadAbortException)
            {
                // do nothing, it's a redirection
            }
            catch (Exception ex)
            {
                // The error message is shown as a user message, so the page still renders the rest
                // of its content.
                ExceptionLog.Log("Report", ex);
                UserMessage.AddMessage(MsgCategory.Error, ex.Message, "Error lors du chargement du rapport");
            }
        }
        private DateTime _dateTo;
        /// <summary>
        /// These protected fields are matched by ID to the controls in the page markup.
        /// </summary>
        protected HtmlAnchor lnkPrevious;
        protected HtmlAnchor lnkNext;
        protected ucDateRangePicker ucDateRangePicker1;
        private DateTime _dateStart;
        protected DropDownList lstGroup;
        protected HtmlGenericControl divFilterBySalesType;
        protected DropDownList lstReportScope;
        protected HtmlGenericControl divWeekSetting;
        protected DropDownList lstStartOfWeek;

        /// <summary>
        /// Called from the markup after Page_Load. The order of the calls below sets the order of
        /// the sections on the page.
        /// </summary>
        protected string RenderReports()
        {
            lock (LockReportPage)
            {
                // This all-stores report is fetched directly from Report, so it exists even when
                // the user cannot see every store and _reports has no total entry. The tax,
                // inventory and employee sections read their keys from it.
                var reportForAllStore = Report.GetReportForAllStores();
                StringBuilder sb = new StringBuilder();

                #region Display Report
                RenderSummary(sb);
                RenderPerTaxCustomerCode(reportForAllStore, sb);
                RenderTaxPerProductCode(reportForAllStore, sb);
                // This is the all-stores report when one was added, or else the last accessible
                // store. It is null when the user has access to no store, which the methods
                // receiving it check.
                var lastReport = _reports.LastOrDefault();
                RenderPerPaiementMode(lastReport, sb);
                RenderCostAndProfit(sb);
                RenderCashierTransactions(sb);
                DebugValidateDebitAndCredit(lastReport);
                RenderStatistics(sb);
                RenderCashierCount(sb);
                RenderSalesByCategory(sb);
                RenderSalesByBrand(sb);

                RenderInventory(sb, reportForAllStore);
                RenderInventoryAdjustement(lastReport, sb);
                RenderSalesByEmployees(reportForAllStore, sb);
                RenderTransferBetweenStores(sb);
                // The list of products about to be deleted is only written when automatic deletion
                // is turned on.
                if (Pos.Shared.Settings.Current.EnableAutoDeleteProduct) {
                    DisplayProductToDelete(sb);

                }
                #endregion

                return sb.ToString();
            }
        }

        private void RenderSummary(StringBuilder sb)
        {
            // For example, with net sales 100, points 5, preparation 2, shipping 10, refunds 3 and
            // discounts 7, the first row gives 100+5-2-10+3+7 = 103. Subtracting the discount (7)
            // and refund (3) rows gives 93, which equals the "Vente Articles" row.
            WriteSectionHeader(sb, "Sommaire", null, true);

            WriteRowWithNumber(sb, "Vente avant rabais", "Montant vendu excluant les rabais accorder et remboursement",
                r => r.NetSales + r.AmountPayWithPoints - r.PreparationFee - r.Shipping + r.TotalRefund + r.TotalDiscount,
                ReportDisplayOption.Money);
            
            WriteRowWithNumber(sb, "Rabais", "Reduction de prix accordé",
              r => -r.TotalDiscount, ReportDisplayOption.Money);

            WriteRowWithNumber(sb, "Remboursement", "Montant versé aux clients",
            r => -r.TotalRefund, ReportDisplayOption.Money);

            WriteRowWithNumber(sb, "Vente Articles", "Total des articles vendu, n'inclue pas les taxes ni le transport",
                r => r.NetSales+r.AmountPayWithPoints-r.PreparationFee-r.Shipping, ReportDisplayOption.Money);

            WriteRowWithNumber(sb, "Point de fidélité", "Points utilisé pour obtenir un rabais",
                r => -r.AmountPayWithPoints, ReportDisplayOption.Money);
            
            WriteRowWithNumber(sb, "Frais de préparation", "Frais de préparation chargé au clients",
                r => r.PreparationFee, ReportDisplayOption.Money);

            WriteRowWithNumber(sb, "Transport", "Frais de transport chargé au clients",
                r => r.Shipping, ReportDisplayOption.Money);

            // This is the only summary row compared with the previous period. The others show the
            // current values only.
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Vente Net", "N'inclue pas les taxes ni les cartes cadeaux. Inclue les frais de transport",
                r => r.NetSales, ReportDisplayOption.Money);

            WriteRowWithNumber(sb, "Cartes cadeaux émises", "Total de la valeur des cartes cadeaux vendus ou émises",
                r => r.GiftCardSold, ReportDisplayOption.Money);

            // Sold and used deposits follow as indent-1 sub-rows under this total.
            WriteRowWithNumber(sb, "Dépôts de sécurité", "Total de la valeur des dépôts de sécurité vendus ou utilisés",
                r => r.SecurityDepositTotal, ReportDisplayOption.Money,0,"<a onclick=''>détail</a>");

            WriteRowWithNumber(sb, "Dépôts de sécurité vendu", "Total de la valeur des dépôts de sécurité vendus",
            r => r.SecurityDepositSold, ReportDisplayOption.Money, 1);

            WriteRowWithNumber(sb, "Dépôts de sécurité utilisé", "Total de la valeur des dépôts de sécurité utilisé",
                r => r.SecurityDepositUsed, ReportDisplayOption.Money, 1);

            WriteRowWithNumber(sb, "TPS", "Total de la taxe TPS payés par les clients",
                r => r.Tax1, ReportDisplayOption.Money);

            WriteRowWithNumber(sb, "TVQ", "Total de la taxe TVQ payés par les clients",
                r => r.Tax2, ReportDisplayOption.Money);

            WriteRowWithNumber(sb, "Total", "Total des ventes",
                r => r.Total, ReportDisplayOption.Money);

            WriteSectionFooter(sb);
        }

        private void RenderTransferBetweenStores(StringBuilder sb)
        {
            // Single-store setups get no transfer section at all.
            if (DatabaseInterface.IsMultipleStore)
            {
                try
                {
                    // The columns list every active store, not just the accessible ones, and no
                    // per-store totals column is shown (onlyTotal is false). The Total column
                    // appears only for users who see every store.
                    WriteSectionHeader(sb, "Transferts entre magasins", null, SessionVariable.HasAccessToAllStores, true, false);
                    // Each row is a destination store, sorted by name. Each column is a source
                    // store, in the same unsorted ActiveStores order as the header, so the cells
                    // line up with the header.
                    foreach (var store in Db.Stores.ActiveStores.OrderBy(h => h.Name))
                    {
                        var sb2 = new StringBuilder();
                        Decimal sumPerStore = 0;
                        string StoreName = store.NameNotNull;
                        sb2.AppendFormat("<tr><td title=\"{1}\">{0}</td>", HttpUtility.HtmlEncode("vers " + StoreName), HttpUtility.HtmlEncode("Total des transferts en direction de " + StoreName));
                        foreach (var store2 in Db.Stores.ActiveStores)
                        {
                            sb2.Append("<td>");
                            // The diagonal cell, a store sending to itself, is always "-".
                            if (store.Id == store2.Id)
                            {
                                sb2.Append("-");
                            }
                            else if (SessionVariable.HasAccess(store.Id) || SessionVariable.HasAccess(store2.Id))
                            {
                                Decimal amount = 0;
                                // The amount is read from the source store's report, keyed by the
                                // destination id. A missing dictionary or key leaves amount at 0,
                                // which is shown as "-".
                                Dictionary<int, decimal> transferToOtherStore = this.Report.GetReportForStore(store2.Id).TransferToOtherStore;
                                transferToOtherStore?.TryGetValue(store.Id, out amount);
                                if (amount == 0)
                                {
                                    sb2.Append("-");
                                }
                                else
                                {
                                    // The link passes the source as idStoreFrom, the destination
                                    // as idStoreTo, and the report's start and end as ISO dates.
                                    sb2.AppendFormat("<a href=\"WebPageReportTransfer.aspx?idStoreFrom={0}&idStoreTo={1}&from={2}&to={3}\">{4:c}</a>", store2.Id, store.Id, _dateStart.ToString("yyyy-MM-dd"), Report.DateEnd.ToString("yyyy-MM-dd"), amount);
                                    sumPerStore += amount;
                                }
                            }
                            sb2.Append("</td>");
                        }
                        // This matches the header's Total column, which also needs access to every
                        // store.
                        if (SessionVariable.HasAccessToAllStores)
                        {
                            sb2.AppendFormat("<td>{0:c}</td>", sumPerStore);
                        }
                        sb2.AppendFormat("</tr>");
                        // Each row is built in its own buffer so that destinations with no visible
                        // transfers can be dropped entirely.
                        if (sumPerStore != 0)
                        {
                            sb.Append(sb2);                            
                        }
                    }

                    WriteSectionFooter(sb);

                }
                catch (Exception ex)
                {
                    LogError(sb, ex);
                }

            }
        }



        private void RenderSalesByEmployees(ReportForOneStore reportForAllStore, StringBuilder sb)
        {
            try
            {
                // Judging by the Sum, Count, Average and Median calls below, each employee name
                // maps to a list of per-sale totals, and NbItems maps the same names to per-sale
                // item counts.
                var Sales = reportForAllStore.SalesPerEmployes;
                var NbItems = reportForAllStore.NbItemsPerEmployes;

                if (Sales != null)
                {
                    sb.AppendFormat("<h3 id=parEmployee>Ventes par employés</h3>");
                    sb.Append("<div id=general class=tableReport><table><thead><tr>");
                    sb.Append("<td>Nom</td><td>Nombre de ventes<br>Pourcentage</td><td>Nombre d'article<br>par vente (moyenne)</td><td>Nombre d'article<br>par vente (médian)</td>\r\n<td>Total par vente<br>(moyenne)</td><td>Total par vente<br>(médian)</td><td>Total</td></tr></thead>\r\n<tbody>");

                    // For example, employees with sale totals of 300 and 100 give a global sum of
                    // 400. They are listed in that order with 75.0% and 25.0% of the sales.
                    var salesSum = Sales.ToDictionary(x => x.Key, x => x.Value.Sum());
                    var globalSum = salesSum.Values.Sum();

                    foreach (var item in salesSum.OrderByDescending(x => x.Value))
                    {
                        var name = item.Key ?? "<non défini>";
                        // An employee missing from either dictionary leaves that value null, so
                        // its count, averages or medians print as empty through the format string.
                        Sales.TryGetValue(name, out var sales);
                        NbItems.TryGetValue(name, out var items);

                        sb.Append(string.Format(@"<tr><td>{0}</td><td>{1}<br>{2:P1}</td>
<td class=NbItemAvg>{3:N1}</td><td class=NbItemMed>{4:N1}</td>
<td class=SalesAvg>{5:C}</td><td class=SalesMed>{6:C}</td><td>{7:C}</td></tr>", 
                            HttpUtility.HtmlEncode(name), sales?.Count, Util.SafeDivision(item.Value, globalSum),
                            items?.Average(), items?.Median(), sales?.Average(), sales?.Median(), item.Value));                    
                    }

                    sb.Append("</tbody></table>");
                    WriteSectionFooter(sb);
                }
            }
            catch (Exception ex)
            {
                LogError(sb, ex);
            }
        }

        private void RenderInventoryAdjustement(ReportForOneStore lastReport, StringBuilder sb)
        {
            // There is no section when the user has no store report.
            if (lastReport == null) return;

            var adjustements = lastReport.AdjustementsNotNull;
            if (adjustements.Any())
            {

                WriteSectionHeader(sb, "Ajustement d'inventaire par employés");

                // The employee list comes only from the last report, which is the all-stores or
                // single-store one, so employees with adjustments only in other entries get no
                // row.
                var employees = adjustements.Select(a => a.Employee).Distinct();
                foreach (string employee in employees)
                {
                    WriteInventoryAdjustementForEmployee(sb, employee);
                }
                WriteSectionFooter(sb);

                // The per-category table only appears when the InventoryAjustementCategories
                // setting has a non-blank value.
                if (!string.IsNullOrWhiteSpace(Pos.Shared.Settings.Current.InventoryAjustementCategories))
                {

                    WriteSectionHeader(sb, "Ajustement d'inventaire par catégories");

                    // compute data
                    var listCategories = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (var item in _reports)
                    {
                        // This rewrites AdjustementPerCategory on each shared report object on
                        // every render. Adjustments with no category are summed under "non
                        // défini".
                        item.AdjustementPerCategory = new Dictionary<string, decimal>();
                        foreach (var adjustment in item.AdjustementsNotNull)
                        {
                            var category = adjustment.Category ?? "non défini";
                            listCategories.Add(category);
                            Util.AddToDictionary(item.AdjustementPerCategory, category, adjustment.Total);
                        }
                    }

                    foreach (var cat in listCategories.OrderBy(a => a))
                    {
                        // One value per report, in _reports order, with 0 for a category that a
                        // store does not have.
                        var total = new List<decimal>();
                        foreach (var report in _reports)
                        {
                            total.Add(UtilWeb.DictionnaryValue(report.AdjustementPerCategory, cat));
                        }
                        var catNotNull = cat ?? "Non défini";
                        WriteRowWithNumber(sb, catNotNull, "Ajustement avec la catégorie " + catNotNull, total, null, ReportDisplayOption.Money, ReportDisplayOption.None);
                    }
                    WriteSectionFooter(sb);
                }

            }
        }
        private void RenderInventory(StringBuilder sb, ReportForOneStore reportForAllStore)
        {
            WriteSectionHeader(sb, "Inventaire", "Somme des coûts; si le produit est dans plusieurs catégories, seul la catégorie principale sera considéré");

            // Without the old-reports permission, only the header and footer are written.
            if (SessionVariable.HasPermission(Permission.AccessToOldReports))
            {
                if (Report.GiftCards > 0)
                {
                    // The lambda ignores its argument and returns the report-wide total. Indent -1
                    // leaves every cell but the last one empty, and since the previous-period
                    // value is the same number, the comparison line always shows "-".
                    WriteRowWithImprovementOverComparaisonPeriod(sb, "Cartes cadeaux", "Valeur total des cartes cadeaux",
                        r => Report.GiftCards, ReportDisplayOption.Money, -1);
                }

                if (Report.SecurityDeposit > 0)
                {
                    WriteRowWithImprovementOverComparaisonPeriod(sb, "Dépôts de sécurité", "Valeur total des Dépôts de sécurité",
                        r => Report.SecurityDeposit, ReportDisplayOption.Money, -1);
                }

                if (Report.PointsValue > 0)
                {
                    WriteRowWithImprovementOverComparaisonPeriod(sb, "Points échangeable", string.Format("Valeur total échangeable des clients qui ont plus {0}+ points", Pos.Shared.Settings.Current.StampExchangeNb),
                        r => Report.PointsValue, ReportDisplayOption.Money, -1);
                }

                // Unlike the other rows, credit notes are shown whenever they are not zero,
                // because a negative value has its own meaning given in the tooltip.
                if (Report.CreditNotes != 0)
                {
                    WriteRowWithImprovementOverComparaisonPeriod(sb, "Notes de crédit", "Valeur positive: entreprise doit de l'argent au client; valeur négative: les clients doivent de l'argent à l'entreprise",
                        r => Report.CreditNotes, ReportDisplayOption.Money, -1, "<a href='CreditNotes.aspx'>Voir liste</a>");
                }


                if (reportForAllStore.TotalInventory > 0)
                {
                    // This clickable line toggles the rows classed "SubCatInventoryValue" below
                    // it, which start out hidden.
                    WriteRowWithImprovementOverComparaisonPeriod(sb, "Valeur Inventaire", "Valeur de l'inventaire basée sur les coûts",
                        r => Math.Round(r.TotalInventory,2), ReportDisplayOption.Money, 0, "<div onclick=\"showHideSubData('SubCatInventoryValue')\">voir sous-catégories</div>");

                    // This builds up to three nested levels of rows. Each level's class names the
                    // parent id that its "voir sous-catégories" link passes to showHideSubData, so
                    // one click reveals just that parent's children.
                    foreach (var cat in Db.Categories.GetRoot().GetChildren(true))
                    {
                        // Each lambda is applied at once through Select(...).ToList(). Reassigning
                        // func for the sub-levels therefore cannot change rows that are already
                        // written.
                        Func<ReportForOneStore, decimal> func = r => r.GetInventory(cat.Id);

                        var subCat = cat.GetChildren(true);
                        WriteRowWithNumber(sb, cat.Title, "Vente dont la catégorie principale du produit est " + cat.Title,
                            _reports.Select(func).ToList(), _reportsPrevious.Select(func).ToList(), 
                            ReportDisplayOption.Money, ReportDisplayOption.AmountChanged, 1, "SubCatInventoryValue hidden",
                            subCat.Any() ? "<div onclick=\"showHideSubData('SubCatInventoryValue" + cat.Id.ToString() + "')\">voir sous-catégories</div>" : String.Empty);

                        foreach (var subcat in subCat)
                        {
                            func = r => r.GetInventory(subcat.Id);

                            var subsubCat = subcat.GetChildren(true);

                            WriteRowWithNumber(sb, subcat.Title, "Vente dont la catégorie principale du produit est " + subcat.Title,
                                _reports.Select(func).ToList(), _reportsPrevious.Select(func).ToList(),
                                ReportDisplayOption.Money, ReportDisplayOption.AmountChanged, 2,
                                "SubCatInventoryValue" + cat.Id.ToString() + " hidden",
                                subsubCat.Any() ? "<div onclick=\"showHideSubData('SubCatInventoryValue" + subcat.Id.ToString() + "')\">voir sous-catégories</div>" : string.Empty);

                            foreach (var subsubcat in subsubCat)
                            {
                                func = r => r.GetInventory(subsubcat.Id);
                                WriteRowWithNumber(sb, subsubcat.Title, "Vente dont la catégorie principale du produit est " + subsubcat.Title,
                                    _reports.Select(func).ToList(), _reportsPrevious.Select(func).ToList(),
                                    ReportDisplayOption.Money, ReportDisplayOption.AmountChanged, 3,
                                    "SubCatInventoryValue" + subcat.Id.ToString() + " hidden");
                            }
                        }

                    }
                }
            }
            WriteSectionFooter(sb);

        }
        private void RenderSalesByBrand(StringBuilder sb)
        {
            WriteSectionHeader(sb, "Ventes par marques");

            // Each brand is a manufacturer category sorted by title, and brands with no sales in
            // the last report are skipped.
            foreach (Category c in Db.Categories.GetManufacturer().OrderBy(c => c.Title))
            {
                RenderSalesPerBrand(sb, c);
            }
            // Products without brand
            RenderSalesPerBrand(sb, new Category() { TitleFr = "Produits sans marque" });
            WriteSectionFooter(sb);
        }

        private void RenderSalesByCategory(StringBuilder sb)
        {
            WriteSectionHeader(sb, "Ventes par catégories");
            var allProducts = Product.AllWebSiteDictionary(true);
            Category root = Db.Categories.GetRoot();
            // Top-level categories are rendered recursively, with each parent's children following
            // it as hidden rows.
            foreach (Category c in root.GetChildren(true))
            {
                RenderSalesPerCategory(sb, c);
            }
            // Products without category
            Category c_noCateg = new Category() { TitleFr = "Produits sans catégorie", Type = CategoryType.Products };
            RenderSalesPerCategory(sb, c_noCateg, null, 0);

            WriteSectionFooter(sb);
        }

        private void RenderCashierCount(StringBuilder sb)
        {
            // The section is skipped when no report has cashier counts. Its header has no Total
            // column.
            if (_reports.Any(r => r.Cashiers != null))
            {
                WriteSectionHeader(sb, "Fermeture de caisse", null, false);

                // display all cashiers count
                sb.Append("<tr><th></th>");
                foreach (var report in _reports)
                {
                    sb.Append("<td>");
                    if (report.Cashiers != null)
                    {
                        foreach (CashierCounts cashier in report.Cashiers)
                        {
                            bool hasUnbalance = cashier.Unbalance != 0;
                            var listMsg = new StringBuilder();
                            // When other payments are reconciled, each counted payment method
                            // compares counted against computed, with a missing entry taken as 0.
                            // For example, counted 50 against computed 55 adds "method: 50 vs 55"
                            // and marks the block as an error.
                            if (cashier.IsOtherPaymentsReconcile)
                            {
                                foreach (PaymentMethod pm in Enum.GetValues(typeof(PaymentMethod)))
                                {
                                    if (Pos.Shared.Settings.Current.PaymentMethodsToCount.Contains(pm))
                                    {
                                        decimal computed = cashier.OtherPaymentsComputed?.GetValueOrDefault(pm) ?? 0;
                                        decimal counted = cashier.OtherPaymentsCounted?.GetValueOrDefault(pm) ?? 0;
                                        if (computed != counted)
                                        {
                                            listMsg.AppendLine(string.Format("{0}: {1:C} vs {2:C}<br>", PaymentModeUtil.ToString(pm), counted, computed));
                                            hasUnbalance = true;
                                        }
                                    }
                                }
                            }
                            // The block gets the "err" class if either the petty-cash amount or
                            // any counted payment method is off.
                            sb.Append("<div class='cashier " + (hasUnbalance ? "err" : "") + "'>");
                            if (hasUnbalance)
                            {
                                if (cashier.Unbalance != 0)
                                {
                                    sb.Append("Petit caisse: " + Util.AmountToCurrency(cashier.Unbalance, false, true) + "<br>");
                                }
                                sb.AppendLine(listMsg.ToString());
                            }
                            else
                            {
                                sb.Append("ok");
                            }
                            // A deposit amount is appended in both cases, after "ok" or after the
                            // error lines.
                            if (cashier.Depot != 0)
                            {
                                sb.Append("<br>Dépôt: " + Util.AmountToCurrency(cashier.Depot, false, true));
                            }
                            sb.Append("</div>");
                        }
                    }
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
                WriteSectionFooter(sb);
            }
        }

        private void RenderStatistics(StringBuilder sb)
        {
            WriteSectionHeader(sb, "Statistique");
            // Each statistic is shown with its percentage change from the comparison period.
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Nombre de vente", "Nombre de factures émissent",
                r => r.NbSales, ReportDisplayOption.NoFraction);
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Moyenne par facture", "Vente moyenne par facture",
                r => r.AverageSales, ReportDisplayOption.Money);
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Nombre d'article vendu", "Le total des quantités d'articles vendu",
                r => r.NbItems, ReportDisplayOption.NoFraction);
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Moyenne article vendu", "Nombre d'article vendu en moyenne par facture",
                r => r.AverageItems, ReportDisplayOption.None);
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Valeur Inventaire", "Valeur de l'inventaire basée sur les coûts",
                r => r.TotalInventory, ReportDisplayOption.Money);
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Inventaire en transfert", "Valeur de l'inventaire en destination du magasin",
                r => r.InventoryInTransfer, ReportDisplayOption.Money);
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Cartes cadeaux utilisées", "Total de la valeur des cartes cadeaux utilisés en magasin",
                r => r.GiftCardUsed, ReportDisplayOption.Money);
            WriteRowWithImprovementOverComparaisonPeriod(sb, "Achat", "Achat fait aux fournisseurs",
            r => r.TotalSupplierOrder, ReportDisplayOption.Money);


            WriteSectionFooter(sb);
        }
        private static void DebugValidateDebitAndCredit(ReportForOneStore lastReport)
        {
        }
        private void RenderCashierTransactions(StringBuilder sb)
        {
            // The petty-cash list is built only for periods shorter than 60 days.
            if (Report.NbDays < 60) // sinon trop long a calculer
            {
                var totalPerStore = new Dictionary<int, decimal>();
                // The upper bound is one day past DateEnd, so transactions made during DateEnd
                // itself fall inside the searched span.
                var transactions = Transaction.Find(0, null, null, 0, 0, null, Report.DateStart, Report.DateEnd.AddDays(1), 0,
                    TransactionType.PettyCash, 0, TransactionSearchOptions.None);
                WriteSectionHeader(sb, "Transaction(s) petite caisse");
                int i = 0;
                var currentEmployee = SessionVariable.CurrentEmployee;
                foreach (var transaction in transactions)
                {
                    // Transactions from stores the current employee cannot access are skipped, and
                    // they count neither in the totals nor toward the row limit.
                    if (currentEmployee.HasAccessToStore(transaction.IdStore))
                    {
                        Util.AddToDictionary(totalPerStore, transaction.IdStore, transaction.Total);
                        string desc = transaction.Notes;
                        // When a transaction has no notes, its lines are loaded and the first
                        // line's description is used instead.
                        if (string.IsNullOrWhiteSpace(desc))
                        {
                            transaction.LoadLines();
                            desc = transaction.Lines.FirstOrDefault()?.Desc;
                        }
                        WriteRowWithNumber(sb, string.Format("#{0} {1} {2}", transaction.Id, Util.DateTimeToString(transaction.DateCreated), desc),
                            desc,
                            this._reports.Select(r => r.IdStore == transaction.IdStore ? transaction.Total : 0).ToList(),
                            null, ReportDisplayOption.Money, ReportDisplayOption.None);

                        // When the 101st visible transaction has been written, i becomes 101. A
                        // title-only row then gives the count of transactions not shown, counted
                        // from the full result set, and the loop stops, so the Total row sums only
                        // the rows seen so far.
                        if (++i > 100)
                        {
                            WriteRowWithNumber(sb, string.Format("... {0} autres", transactions.Count - 100), desc,
                                null, null, ReportDisplayOption.Money, ReportDisplayOption.None);
                            break;
                        }
                    }
                }
                WriteRowWithNumber(sb, Translation.GetText("Total"), Translation.GetText("Total"),
                    _reports.Select(r => r.IdStore == 0 ? totalPerStore.Values.Sum() : totalPerStore.GetValueOrDefault(r.IdStore)).ToList(),
                    null, ReportDisplayOption.Money, ReportDisplayOption.None);
                WriteSectionFooter(sb);
            }
        }

        private void RenderCostAndProfit(StringBuilder sb)
        {
            // Cost rows need the cost permission. The five component rows are indented under the
            // total cost.
            if (SessionVariable.HasPermission(Permission.ShowSalesReportCost))
            {
                WriteSectionHeader(sb, "Coût et profit");
                WriteRowWithNumber(sb, Translation.GetText("CostTotal"),
                    "Coût des articles vendus", _reports.Select(r => r.CostTotal).ToList(), null, ReportDisplayOption.Money, ReportDisplayOption.None);
                WriteRowWithNumber(sb, Translation.GetText("CostMaterial"),
                    Translation.GetText("CostMaterialTT"),
                    _reports.Select(r => r.CostMaterial).ToList(), null, ReportDisplayOption.Money, ReportDisplayOption.None, 1);
                WriteRowWithNumber(sb, Translation.GetText("CostShipping"),
                    Translation.GetText("CostShippingTT"),
                    _reports.Select(r => r.CostShipping).ToList(), null, ReportDisplayOption.Money, ReportDisplayOption.None, 1);
                WriteRowWithNumber(sb, Translation.GetText("CostCustoms"),
                    Translation.GetText("CostCustomsTT"),
                    _reports.Select(r => r.CostCustoms).ToList(), null, ReportDisplayOption.Money, ReportDisplayOption.None, 1);
                WriteRowWithNumber(sb, Translation.GetText("CostBuild"),
                    Translation.GetText("CostBuildTT"),
                    _reports.Select(r => r.CostBuild).ToList(), null, ReportDisplayOption.Money, ReportDisplayOption.None, 1);
                WriteRowWithNumber(sb, Translation.GetText("CostLabor"),
                    Translation.GetText("CostLaborTT"),
                    _reports.Select(r => r.CostLabor).ToList(), null, ReportDisplayOption.Money, ReportDisplayOption.None, 1);
                // The profit percentage is the only row in this section compared with the previous
                // period.
                WriteRowWithImprovementOverComparaisonPeriod(sb, "% Profit",
                    "Ratio de profit moyen (coût/vente)",
                    r => r.Profit, ReportDisplayOption.Percentage);

                WriteSectionFooter(sb);
            }
        }


        private void RenderPerPaiementMode(ReportForOneStore lastReport, StringBuilder sb)
        {
            if (lastReport == null) return;

            try
            {
                if (lastReport.Payments != null)
                {

                    WriteSectionHeader(sb, "Mode de paiement");
                    // Payment methods are ordered by their amount in the last report, largest
                    // first, and each becomes one row across all reports.
                    foreach (int paymentType in lastReport.Payments.OrderByDescending(kv => kv.Value).Select(kv => kv.Key))
                    {
                        string extraHtml = null;
                        // Credit and debit notes get a link to the credit note history for the same period.
                        if (paymentType == (int)PaymentMethod.CreditAndDebitNote) {
                             extraHtml = "<a href='CreditNotesHistory.aspx?from=" + UtilWeb.DateToString(Report.DateStart) + "&to=" + UtilWeb.DateToString(Report.DateEnd) + "'>détails</a>";
                        }
                        // The second list holds each report's payment count rather than comparison
                        // data. The Smart second-line option prints it under the amount.
                        WriteRowWithNumber(sb, PaymentModeUtil.ToString((PaymentMethod)paymentType), null,
                            _reports.Select(r => r.GetPayment(paymentType)).ToList(),
                            _reports.Select(r => (decimal)r.GetPaymentCount(paymentType)).ToList(), ReportDisplayOption.Money, ReportDisplayOption.Smart, 0, null, extraHtml);
                    }

                    WriteRowWithNumber(sb, "Total", "Total des paiements",
                    r => r.GetPaymentTotal(), ReportDisplayOption.Money);
                    WriteSectionFooter(sb);
                }

            }
            catch (Exception ex)
            {
                // A failure here writes the failing method and message directly into the page,
                // instead of using LogError.
                sb.Append(HttpUtility.HtmlEncode(String.Format("{0} {1}", ex.TargetSite, ex.Message)));
            }

        }

        private void RenderTaxPerProductCode(ReportForOneStore reportForAllStore, StringBuilder sb)
        {
            // Per-product-code taxes are only shown when the all-stores report holds at least two
            // tax codes.
            if (reportForAllStore.TaxesPerProduct == null || reportForAllStore.TaxesPerProduct.Count <= 1) return;
            try
            {
                WriteSectionHeader(sb, "Taxes par type de produit taxable");

                // Each tax code gets three rows: the subtotal sold, the federal tax (Tax1) and the
                // provincial tax (Tax2). A store whose dictionary is null or lacks the code shows
                // 0, which DisplayValue renders blank.
                foreach (char taxCode in reportForAllStore.TaxesPerProduct.Keys)
                {
                    string taxName = Tax.GetTaxName(taxCode);
                    WriteRowWithNumber(sb, string.Format("[{0}] {1} sous-total vendu", taxCode, taxName),
                        null, r =>
                        r.TaxesPerProduct == null || !r.TaxesPerProduct.TryGetValue(taxCode, out ReportForOneStore.Taxes taxes) ? 
                        0M : taxes.SubTotal, ReportDisplayOption.Money);
                    WriteRowWithNumber(sb, string.Format("[{0}] {1} taxe fédéral", taxCode, taxName), null,
                        r => r.TaxesPerProduct == null || !r.TaxesPerProduct.TryGetValue(taxCode, out ReportForOneStore.Taxes taxes) ? 
                        0M : taxes.Tax1, ReportDisplayOption.Money);
                    WriteRowWithNumber(sb, string.Format("[{0}] {1} taxe provincial", taxCode, taxName), null,
                        r => r.TaxesPerProduct == null || !r.TaxesPerProduct.TryGetValue(taxCode, out ReportForOneStore.Taxes taxes) ?
                        0M : taxes.Tax2, ReportDisplayOption.Money);
                }

                WriteSectionFooter(sb);
            }
            catch (Exception ex)
            {
                LogError(sb, ex);
            }

        }
        private void RenderPerTaxCustomerCode(ReportForOneStore reportForAllStore, StringBuilder sb)
        {
            // The same layout as the per-product section, keyed by the customer's tax code, and
            // again shown only when there are at least two codes.
            if (reportForAllStore.TaxesPerCustomer == null || reportForAllStore.TaxesPerCustomer.Count <= 1 ) return;
            try
            {
                WriteSectionHeader(sb, "Taxes par province / code de taxe client");

                foreach (char taxCode in reportForAllStore.TaxesPerCustomer.Keys)
                {
                    string taxName = Tax.GetTaxName(taxCode);
                    WriteRowWithNumber(sb, string.Format("[{0}] {1} sous-total vendu", taxCode, taxName),
                        null, r =>
                        (r.TaxesPerCustomer == null || !r.TaxesPerCustomer.TryGetValue(taxCode, out ReportForOneStore.Taxes taxes)) ? 
                        0M : taxes.SubTotal, ReportDisplayOption.Money);
                    WriteRowWithNumber(sb, string.Format("[{0}] {1} taxe fédéral", taxCode, taxName), null,
                        r => (r.TaxesPerCustomer == null || !r.TaxesPerCustomer.TryGetValue(taxCode, out ReportForOneStore.Taxes taxes)) ? 
                        0M : taxes.Tax1, ReportDisplayOption.Money);
                    WriteRowWithNumber(sb, string.Format("[{0}] {1} taxe provincial", taxCode, taxName), null,
                        r => (r.TaxesPerCustomer == null || !r.TaxesPerCustomer.TryGetValue(taxCode, out ReportForOneStore.Taxes taxes)) ?
                        0M : taxes.Tax2, ReportDisplayOption.Money);
                }

                WriteSectionFooter(sb);
            }
            catch (Exception ex)
            {
                LogError(sb, ex);
            }

        }

        private void DisplayProductToDelete(StringBuilder sb)
        {

            // The list of products to delete only appears on a live day or week report.
            if (!Report.IsLive || (Report.Type != ReportType.Day && Report.Type != ReportType.Week)) return;

            try
            {


                // A product is listed when it was created more than three years ago, is marked not
                // in use, and was last sold before today minus three years plus seven days. That
                // includes products that reach three years without a sale within the coming week.
                // The list is ordered by last sale date.
                var allOldProduct = Product.FindAll(false).
                    Where(p => p.DateCreated < DateTime.Now.AddYears(-3) && p.DateSales < DateTime.Today.AddYears(-3).AddDays(7) && p.NotInUseAnymore).
                    OrderBy(p => p.DateSales);

                var dictId = new HashSet<int>(allOldProduct.Select(q => q.Id));
                var SalesPerProduct = new Dictionary<int, decimal>();
                // Quantities sold are summed over every store and all recorded history, and only
                // for the products listed.
                foreach (SaleStats item in SaleStats.GetStatsSince(DateTime.MinValue, null))
                {
                    if (item.Stat != null)
                    {
                        foreach (SalePerStoreAndProduct perStoreAndProduct in item.Stat)
                        {
                            if (dictId.Contains(perStoreAndProduct.IdProduct))
                            {
                                if (SalesPerProduct.ContainsKey(perStoreAndProduct.IdProduct))
                                {
                                    SalesPerProduct[perStoreAndProduct.IdProduct] += perStoreAndProduct.Qty;
                                }
                                else
                                {
                                    SalesPerProduct.Add(perStoreAndProduct.IdProduct, perStoreAndProduct.Qty);
                                }
                            }
                        }
                    }
                }

                if (dictId.Any())
                {

                    sb.Append("<h3>Produits qui seront effacé</h3>");
                    sb.AppendFormat("Les produits n'ont pas été vendu depuis 3 ans et ne sont pas en inventaire<br>");

                    var lastDateSales = DateTime.MinValue;
                    foreach (var item in allOldProduct)
                    {
                        var dateSales = item.DateSales;
                        // Products already past three years are grouped under today's date. The
                        // rest are grouped under their last sale date, shown as day and month.
                        // Because the list is sorted by sale date, all overdue products come first
                        // under one heading.
                        if (dateSales.AddYears(3) <= DateTime.Today)
                        {
                            dateSales = DateTime.Today;
                        }
                        if (dateSales != lastDateSales)
                        {
                            sb.AppendFormat("<h3>{0: d MMMM}</h3>", dateSales);
                            lastDateSales = dateSales;
                        }

                        sb.Append("<div class=productToDelete>");
                        if (item.PictureId != 0)
                        {
                            sb.AppendFormat("<a href=\"{1}\" style=\"float:left\"><img src=\"{0}\" width=\"40px\" /></a>",
                                HttpUtility.HtmlAttributeEncode(item.GetPictureUrl(40)), HttpUtility.HtmlAttributeEncode(item.GetUrl()));
                        }
                        else
                        {
                            sb.Append("<div></div>");
                        }
                        sb.AppendFormat("<a href=\"{1}\"><b>{0}</b></a><br>", HttpUtility.HtmlEncode(item.Title), HttpUtility.HtmlAttributeEncode(item.GetUrl()));
                        if (item.CategoryBrand != null)
                        {
                            sb.AppendFormat("<a href=\"{1}\">{0}</a><br>", HttpUtility.HtmlEncode(item.CategoryBrandStr), HttpUtility.HtmlAttributeEncode(item.CategoryBrand.GetUrl()));
                        }

                        var qty = decimal.Zero;
                        SalesPerProduct.TryGetValue(item.Id, out qty);
                        // The summed quantity is cast to int, so fractional quantities are
                        // truncated. A product with no recorded sales shows 0.
                        sb.AppendFormat("Prix:{0} &nbsp; Quantité vendu:{1}<br>", item.Price.AmountToCurrency(), (int)qty);

                        sb.Append("</div>");
                    }
                }


            }
            catch (Exception ex)
            {
                LogError(sb, ex);
            }

        }


        private void RenderSalesPerCategory(StringBuilder sb, Category cat, String css = null, int indent = 0)
        {
            try
            {

                // Whether a row appears depends only on the last report. If _reports is empty,
                // Last throws and the catch writes an error line instead.
                ReportForOneStore last = _reports.Last();
                if (last.GetSalesByCategory(cat.Id) != 0 || last.GetQtyByCategory(cat.Id) != 0)
                {
                    var children = cat.GetChildren(true);
                    // Children are expanded only for rows at indent 0 to 3, so the deepest rows
                    // sit at indent 4 and have no toggle link.
                    bool parent = indent <= 3 && children.Any();
                    string extraHtml = null;
                    if (parent) extraHtml = string.Format("<div onclick=\"showHideSubData('subCatOf{0}')\">voir sous-catégories</div>", cat.Id);
                    // Each cell stacks quantity, sales, share of the report's total sales, cost
                    // and profit. Cost and profit are 0, and so blank, without the cost
                    // permission. Line six is null and never shown.
                    WriteRowWithNumber(sb, cat.Title, null,
                        r => r.GetQtyByCategory(cat.Id), ReportDisplayOption.Smart, "Qté",
                        r => r.GetSalesByCategory(cat.Id), ReportDisplayOption.Money, "Vente",
                        r => r.GetSalesByCategory(cat.Id).SafeDivision(r.Sales), ReportDisplayOption.Percentage, "% du total",
                        r => SessionVariable.HasPermission(Permission.ShowSalesReportCost) ? r.GetCostByCategory(cat.Id) : 0, ReportDisplayOption.Money, "Coût",
                        r => SessionVariable.HasPermission(Permission.ShowSalesReportCost) ? r.GetProfit(cat.Id) : 0, ReportDisplayOption.Percentage, "Profit",
                        null, ReportDisplayOption.None, null, css, indent, extraHtml);

                    if (parent)
                    {
                        // create a css class for all category of this children
                        string ccsPerParent = "subCatOf" + cat.Id.ToString() + " hidden";

                        // for each children, call recursively this algorithm
                        foreach (Category subcat in children)
                        {
                            RenderSalesPerCategory(sb, subcat, ccsPerParent, indent + 1);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogError(sb, ex);
            }

        }
        private void RenderSalesPerBrand(StringBuilder sb, Category cat)
        {
            // With no reports (no store access) there are no sales to show.
            var sales = _reports.LastOrDefault()?.GetSalesByCategory(cat.Id) ?? 0;
            if (sales != 0)
            {
                RenderCategoryInfo(sb, cat);
            }
        }

        private void RenderCategoryInfo(StringBuilder sb, Category cat)
        {
            // Inventory and ratio (lines five and six) are dropped on day reports by the six-line
            // writer. The label column for the stacked values is likewise omitted for day reports.
            WriteRowWithNumber(sb, cat.Title, null,
                r => r.GetQtyByCategory(cat.Id), ReportDisplayOption.Smart, "Qté",
                r => r.GetSalesByCategory(cat.Id), ReportDisplayOption.Money, "Vente",
                r => SessionVariable.HasPermission(Permission.ShowSalesReportCost) ? r.GetCostByCategory(cat.Id) : 0, ReportDisplayOption.Money, "Coût",
                r => SessionVariable.HasPermission(Permission.ShowSalesReportCost) ? r.GetProfit(cat.Id) : 0, ReportDisplayOption.Percentage, "Profit",
                r => r.GetInventory(cat.Id), ReportDisplayOption.Money, "Inventaire",
                r => r.GetInventoryRatio(cat.Id), ReportDisplayOption.Number1, "Ratio", null, 0,
                Report.Type == ReportType.Day ? string.Empty : "<div class=subline>Qté:<br>Vente:<br>Coût:<br>Profit:<br>Inventaire:<br>Ratio:</div>");

        }
        private void WriteInventoryAdjustementForEmployee(StringBuilder sb, string employee)
        {
            var employeeShow = employee ?? "Non défini";
            // The CSS class built from the employee name links the summary row's "voir detail"
            // toggle to that employee's hidden detail rows.
            var cssClass = "subEmployee" + Util.CleanString(employeeShow);

            string htmlExtra = "<div onclick=\"showHideSubData('" + cssClass + "')\">voir detail</div>";

            // One filtered sequence per report, in _reports order, with null employees matching
            // null.
            var data = _reports.Select(r => r.AdjustementsNotNull.Where(a => a.Employee == employee)).ToArray();
            // The first line is the adjustment count. The sums are passed in the comparison slot
            // with the Money option, so the second line shows the sum, classed as up when positive
            // and down when negative.
            WriteRowWithNumber(sb, employeeShow, "Ajustement d'inventaire fait par " + employeeShow,
                data.Select(ajustements => (decimal)ajustements.Count()).ToList(),
                data.Select(ajustements => ajustements.Sum(b => b.Total)).ToList(),
                ReportDisplayOption.NoFraction, ReportDisplayOption.Money, 1, null, htmlExtra);

            // The detail rows come from the last report only. The caller returns early when there
            // is no report, so this element always exists.
            var lastStoreWithAccess = data.Last();
            // Stores are listed with the most adjustments first, and within each store adjustments
            // are sorted by total, largest first.
            var dictOfAdjustementPerStore = lastStoreWithAccess.GroupBy(a => a.IdStore).OrderByDescending(g => g.Count());
            foreach (var g in dictOfAdjustementPerStore)
            {
                var store = Db.Stores.Get(g.Key);
                if (store != null)
                {
                    sb.AppendFormat("<tr class=\"{1} hidden\"><td colspan=10><b class=indent2>{0}</b></td></tr>", HttpUtility.HtmlEncode(store.Name), cssClass);
                    foreach (var adjustements in g.OrderByDescending(a => a.Total))
                    {
                        sb.AppendFormat("<tr class=\"{0} hidden\"><td colspan=10><span class=indent3>", cssClass);
                        // Each detail shows the total, the quantity change and the product's
                        // current cost. An id that is no longer in the product cache prints as a
                        // deleted product.
                        var product = Product.Cache(adjustements.IdProduct);
                        if (product != null)
                        {
                            sb.AppendFormat("<b>{0}</b> [{1} @ {2}] {3}",
                                adjustements.Total.AmountToCurrency(), adjustements.QtyChange.DecimalToString(),
                                product.CostTotal.AmountToCurrency(), HttpUtility.HtmlEncode(product.TitleFull));
                        }
                        else
                        {
                            sb.Append("Produit efface #" + adjustements.IdProduct.ToString());
                        }
                        sb.Append("</span></td></tr>");

                    }
                }
            }
        }

        private void WriteSectionHeader(StringBuilder sb, String name, string secondTitle = null, bool addTotalColumn = true, bool listAllStores = false, bool onlyTotal = false)
        {
            // The same name gives the heading's id and, through CleanString, the id of the table
            // wrapper.
            sb.AppendFormat("<h3 id={1}>{0}</h3>", HttpUtility.HtmlEncode(name), Util.StripInvalideCaracter(name));
            if (secondTitle != null)
            {
                sb.AppendFormat("{0}<br>", HttpUtility.HtmlEncode(secondTitle));
            }
            sb.Append("<div id='" + Util.CleanString(name) + "' class=tableReport><table><thead><tr><td></td>");

            if (!onlyTotal)
            {
                // The store columns follow the same list and order as _reports when listAllStores
                // is false. The transfer section passes true to list every active store instead.
                foreach (var store in listAllStores ? Db.Stores.ActiveStores : DatabaseInterface.StoresWithAccess)
                {
                    sb.AppendFormat("<td>{0}</td>", HttpUtility.HtmlEncode(store.Name));
                }
            }
            // This condition matches the one under which Page_Load appends the all-stores report,
            // so a Total heading appears exactly when that extra column of values exists.
            if (DatabaseInterface.IsMultipleStore && addTotalColumn && SessionVariable.HasAccessToAllStores)
            {
                sb.Append("<td>Total</td>");
            }
            sb.Append("</tr></thead><tbody>");
        }
        private void WriteSectionFooter(StringBuilder sb)
        {
            sb.Append("</tbody></table></div>");
        }
        private void WriteRowWithImprovementOverComparaisonPeriod(StringBuilder sb, string title, string tooltip, Func<ReportForOneStore, decimal> function, ReportDisplayOption options, int indent = 0, string extraHtml = null)
        {
            // The second line shows the percentage change of each report against the matching
            // entry in the comparison period.
            WriteRowWithNumber(sb, title, tooltip, _reports.Select(function).ToList(),
                _reportsPrevious.Select(function).ToList(), options, ReportDisplayOption.PercentageUpDown, indent, null, extraHtml);
        }

        private void WriteRowWithNumber(StringBuilder sb, string title, string tooltip, Func<ReportForOneStore, decimal> function, ReportDisplayOption optionsFirstLine, int indent = 0, string cssClass = null, string extraHtml = null)
        {
            // The comparison values are computed but not displayed, because the second-line option
            // is None.
            WriteRowWithNumber(sb, title, tooltip, _reports.Select(function).ToList(),
                _reportsPrevious.Select(function).ToList(), optionsFirstLine, ReportDisplayOption.None, indent, cssClass, extraHtml);
        }

        private void WriteRowWithNumber(StringBuilder sb, string title, string tooltip, IList<decimal> results, IList<decimal> resultsPrevious, ReportDisplayOption optionsFirstLine,
            ReportDisplayOption optionsSecondLine, int indent = 0, string cssClass = null, string extraHtml = null)
        {
            // A blank title is replaced so that both the row id and the label are non-empty.
            if (string.IsNullOrWhiteSpace(title)) {
                title = "Sans titre";
            }
            sb.Append("<tr id='" + Util.CleanString(title) + "' ");
            if (cssClass != null)
            {
                sb.AppendFormat(" class=\"{0}\"", cssClass);
            }
            sb.AppendFormat("><td title=\"{0}\">", HttpUtility.HtmlEncode(tooltip));
            if (indent > 0)
            {
                sb.AppendFormat("<div style=\"padding-left:{0}px\">", indent * 20);
            }
            sb.Append(HttpUtility.HtmlEncode(title));
            if (extraHtml != null)
            {
                // extraHtml is inserted as is, not encoded, so callers pass ready markup such as
                // toggle links.
                sb.AppendFormat("<div class=extraHtml>{0}</div>", extraHtml);
            }
            if (indent > 0)
            {
                sb.AppendFormat("</div>");
            }
            sb.AppendFormat("</td>");

            // A null list writes just the title cell, as used for the "... autres" row.
            if (results == null)
                return;

            var i = 0;
            // Indent -1 is a special value that leaves every column empty except the last one,
            // used for report-wide totals. Because -1 is not above 0, no padding div is written
            // either.
            if (indent == -1)
            {
                // if all number have to be the same
                for (; i < results.Count() - 1; i++)
                {
                    sb.Append("<td></td>");
                }
            }

            for (; i < results.Count; i++)
            {
                var result = results[i];
                sb.AppendFormat("<td>{0}", DisplayValue(result, optionsFirstLine));
                if (optionsSecondLine != ReportDisplayOption.None &&
                    resultsPrevious != null)
                {
                    // A shorter comparison list yields 0, which shows "-" for the up/down and
                    // amount-changed lines.
                    var previous = resultsPrevious.Count >= i + 1 ? resultsPrevious[i] : 0;

                    switch (optionsSecondLine)
                    {
                        case ReportDisplayOption.PercentageUpDown:
                            sb.AppendFormat("<span title=\"Moyenne précédente: {0}\" class=", DisplayValue(previous, optionsFirstLine));
                            // For example, previous 100 and result 130 give div 0.3, printed as
                            // up, +, and 30.00% in bold since it is beyond 20%. Result 90 gives
                            // -0.1, printed as down with the sign coming from the number. A zero
                            // on either side, or equal values, shows "-".
                            if (previous == result || previous == 0 || result == 0)
                                sb.Append("same>-");
                            else
                            {
                                if (result > previous)
                                    sb.Append("up>+");
                                else
                                    sb.Append("down>");
                                var div = (result - previous) / previous;
                                if (div > 0.2M || div < -0.2M)
                                    sb.Append("<b>");
                                sb.Append(div.ToString("p2"));
                                if (div > 0.2M || div < -0.2M)
                                    sb.Append("</b>");
                            }
                            break;
                        case ReportDisplayOption.Money:
                            sb.AppendFormat("<span class=");
                            // Here the second list carries a value of its own, not a previous
                            // period, and its sign alone picks the up or down class.
                            if (previous == 0)
                                sb.Append("same>-");
                            else
                            {
                                if (previous > 0)
                                    sb.Append("up>+");
                                else
                                    sb.Append("down>");
                                sb.Append(DisplayValue(previous, optionsSecondLine));
                            }
                            break;
                        case ReportDisplayOption.AmountChanged:
                            sb.AppendFormat("<span title=\"Moyenne précédente: {0}\" class=", DisplayValue(previous, optionsFirstLine));
                            if (previous == result || previous == 0 || result == 0)
                                sb.Append("same>-");
                            else
                            {
                                if (result > previous)
                                    sb.Append("up>+");
                                else
                                    sb.Append("down>");
                                // For example, previous 200 and result 150 give diff -50 and div
                                // -0.25. It is shown as down and bold, with the amount printed in
                                // smart format.
                                var diff = result - previous;
                                var div = diff / previous;
                                if (div > 0.2M || div < -0.2M)
                                    sb.Append("<b>");
                                sb.Append(diff.AmountToStringSmart(false));
                                if (div > 0.2M || div < -0.2M)
                                    sb.Append("</b>");
                            }
                            break;
                        case ReportDisplayOption.Smart:
                            // The second list holds a count that is printed on its own line, as in
                            // the payment-mode section.
                            sb.Append("<br>");
                            sb.Append(previous.AmountToStringSmart());
                            break;
                    }
                    sb.Append("</span>");
                }

                sb.Append("</td>");
            }
            sb.Append("</tr>");
        }

        private void WriteRowWithNumber(StringBuilder sb, string title, string tooltip,
            Func<ReportForOneStore, decimal> line1, ReportDisplayOption displayLine1, string line1Tooltip,
            Func<ReportForOneStore, decimal> line2, ReportDisplayOption displayLine2, string line2Tooltip,
            Func<ReportForOneStore, decimal> line3, ReportDisplayOption displayLine3, string line3Tooltip,
            Func<ReportForOneStore, decimal> line4, ReportDisplayOption displayLine4, string line4Tooltip,
            Func<ReportForOneStore, decimal> line5, ReportDisplayOption displayLine5, string line5Tooltip,
            Func<ReportForOneStore, decimal> line6, ReportDisplayOption displayLine6, string line6Tooltip,
            String cssClass = null, int indent = 0, string extraHtml = null
            )
        {
            if (cssClass != null)
                sb.AppendFormat("<tr class=\"{0}\">", cssClass);
            else
                sb.Append("<tr>");
            sb.AppendFormat("<td title=\"{0}\">", HttpUtility.HtmlEncode(tooltip));
            if (indent > 0)
            {
                sb.AppendFormat("<div style=\"padding-left:{0}px\">", indent * 20);
            }
            sb.Append(HttpUtility.HtmlEncode(title));
            if (extraHtml != null)
            {
                sb.AppendFormat("<div class=extraHtml>{0}</div>", extraHtml);
            }
            if (indent > 0)
            {
                sb.AppendFormat("</div>");
            }
            sb.AppendFormat("</td>");
            // Each report gets one cell holding four stacked values, and there is no comparison
            // data in this layout.
            foreach (ReportForOneStore report in _reports)
            {
                sb.Append("<td>\r\n" +
                    DisplayValue(line1(report), displayLine1, line1Tooltip) + "<br>\r\n" +
                    DisplayValue(line2(report), displayLine2, line2Tooltip) + "<br>\r\n" +
                    DisplayValue(line3(report), displayLine3, line3Tooltip) + "<br>\r\n" +
                    DisplayValue(line4(report), displayLine4, line4Tooltip));
                // Lines five and six are dropped for day reports, and also when their function or
                // tooltip is null.
                if (Report.Type != ReportType.Day && line5Tooltip != null && line5 != null)
                {
                    sb.Append("<br>" + DisplayValue(line5(report), displayLine5, line5Tooltip));
                }
                if (Report.Type != ReportType.Day && line6Tooltip != null && line6 != null)
                {
                    sb.Append("<br>" + DisplayValue(line6(report), displayLine6, line6Tooltip));
                }
                sb.AppendFormat("</td>");
            }
            sb.Append("</tr>");
        }

        private string DisplayValue(decimal value, ReportDisplayOption options, string tooltip = null)
        {
            string str;
            // Zero always renders as a blank cell, whatever the option.
            if (value == 0)
                str = "&nbsp;";
            else if (options == ReportDisplayOption.Money)
                str = Util.AmountToCurrency(value, false, true);
            else if (options == ReportDisplayOption.NoFraction)
                str = ((int)Math.Ceiling(value)).ToString();
            else if (options == ReportDisplayOption.Percentage)
                str = string.Format("{0:P2}", value);
            else if (options == ReportDisplayOption.Number1)
                str = String.Format("{0:N1}", value);
            else if (options == ReportDisplayOption.Smart)
                str = value.AmountToStringSmart();
            else
                str = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (tooltip != null)
            {
                // The tooltip also becomes a CSS class through CleanString, so each stacked value
                // can be styled by its label.
                return "<span title='" + HttpUtility.HtmlEncode(tooltip) + "' class='" + Util.CleanString(tooltip) + "'>" + str + "</span>";
            }
            return str;
        }

        protected void lstGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the blank item, so choosing it removes the group filter from the URL.
            if (lstGroup.SelectedIndex <= 0)
            {
                Response.Redirect(UtilUrl.RemoveQueryString(Request.Url, QueryGroup));
            }
            else
            {
                Response.Redirect(UtilUrl.AppendQueryString(Request.Url, QueryGroup, lstGroup.SelectedValue, false));
            }
        }
        protected void lstReportScope_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is also the value Page_Load assumes when scope is missing, so it is dropped
            // from the URL.
            if (lstReportScope.SelectedIndex <= 0)
            {
                Response.Redirect(UtilUrl.RemoveQueryString(Request.Url, QueryScope));
            }
            else
            {
                Response.Redirect(UtilUrl.AppendQueryString(Request.Url, QueryScope, lstReportScope.SelectedIndex.ToString(), false));
            }
        }
        protected void lblStartOfWeek_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The setting is saved first. The week start is then recomputed from the query-string
            // date kept in _dateStart, and the redirect carries it in parsable form.
            Settings.Update("_ReportStartOfWeek", lstStartOfWeek.SelectedValue);
            // definir le premier jour du debut de la semaine
            var d = Report.CalculateReportStartDate(_dateStart, ReportType.Week);
            Response.Redirect(UtilUrl.AppendQueryString(Request.Url, QueryDate, d.ToParsableString(), false));
        }

        private void LogError(StringBuilder sb, Exception ex)
        {
            // Frame 1 of the exception's stack trace is taken as the method name, or frame 0 when
            // the exception was thrown in the render method itself.
            var trace = new StackTrace(ex);
            // The error text is HTML-encoded and written inline into the report, so a failing
            // section leaves a message in place of its content.
            sb.Append("Error: " + HttpUtility.HtmlEncode((trace.GetFrame(1) ?? trace.GetFrame(0)).GetMethod().Name + " " + ex.Message));
        }
    }

}
