/*
 * Defines employee rights as bit flags in a 64-bit value, so an employee's rights combine with |
 * and are tested with &.
 */
using System;

namespace Pos.Shared
{
    /// <summary>What an employee may do, one bit each; some values go by several names.</summary>
    [Flags]
    public enum Permission : long
    {
        /// <summary>
        /// Aliases share their bit with the first name: Administration and Administrator are the
        /// same value, so testing either one tests the same right, and ToString may print any of
        /// the names given to a value.
        /// </summary>
        Administrator = 1L << 0, Administration = Administrator, Manager_Admin = Administrator, Manager_Administration = Administrator,
        GeneralManagement = 1L << 1, General = GeneralManagement, Manager_Information = GeneralManagement,
        WebsiteManageAll = 1L << 2, ALLOW_CONFIG = WebsiteManageAll, Manager_WebSite = WebsiteManageAll, Manager_Site = WebsiteManageAll,
        Settings = 1L << 3, ALLOW_SETTINGS = Settings, SettingsUpdate = Settings, ManageShopSettings = Settings,
        ReportSales = 1L << 4, SALES = ReportSales, SalesReport = ReportSales,
        UpdateTexts = 1L << 5, Translate = UpdateTexts,
        StoreEdit = 1L << 6, Stores = StoreEdit,
        CustomerManagementEdit = 1L << 7, CUSTOMER_EDIT = CustomerManagementEdit,
        ProductAdd = 1L << 8, PRODUCT_EDIT = ProductAdd,
        CategoryEdit = 1L << 9, EDIT_BRAND = CategoryEdit,
        ALLOW_EXPORT = 1L << 10,
        AccessToOldReports = 1L << 11,
        AccountingSettings = 1L << 12,
        AdvancedReports = 1L << 13,
        BackOffice = 1L << 14,
        EmailManagement = 1L << 15,
        FullReport = 1L << 16,
        GiftReinitialize = 1L << 17,
        InternalLink = 1L << 18,
        InventoryRecount = 1L << 19,
        InvoicesView = 1L << 20,
        MailChimp = 1L << 21,
        ManageEmployee = 1L << 22,
        ManageEmployeePunch = 1L << 23,
        ManageReferrers = 1L << 24,
        OneTimeImportation = 1L << 25,
        OnlineConfigInfoBox = 1L << 26,
        OnlineCustomerCanWorkHour = 1L << 27,
        OpenCashDrawer = 1L << 28,
        Payment = 1L << 29,
        PrivilegedButton = 1L << 30,
        /// <summary>
        /// The L suffix makes each shift 64-bit. On an int, 1 &lt;&lt; 32 gives 1, because the
        /// shift count is taken modulo 32, and that would land on Administrator's bit.
        /// </summary>
        REPORT_BY_ATTRIB = 1L << 31,
        ReportEmployee = 1L << 32,
        ReportInventory = 1L << 33,
        ReportNotifications = 1L << 34,
        ReportProduct = 1L << 35,
        ReportSalesByCategory = 1L << 36,
        ReportsPOSPaymentMode = 1L << 37,
        SALES_BY_PROMOTION = 1L << 38,
        ShowSalesReportCost = 1L << 39,
        /// <summary>The maintenance buttons (AdminGeneral.aspx).</summary>
        PrivilegedButton4 = 1L << 40,
    }
}
