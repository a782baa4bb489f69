/*
 * Upgrades an installed site one numbered step at a time. A step may change the SQL Server schema,
 * rewrite settings or stored records, or edit the site's .aspx, master and robots.txt files on
 * disk. The stored Version setting records the last step applied. The page shows an install button
 * while Version is below LatestVersion, and each click runs InstallPatch for Version + 1. Every
 * case of InstallPatch's switch ends by jumping to case 999, which writes the new Version, so one
 * click applies exactly one step and reports its outcome through UserMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Oblelor;
using Oblelor.Database;
using Oblelor.IO;
using Oblelor.Models;
using Oblelor.Modules.Favicon;
using Oblelor.Modules.MailChimp;
using Oblelor.Products;
using Pos;
using Pos.Shared;

namespace WebSite.Admin
{
    /// <summary>
    /// Code-behind for the patch screen. All patch logic is static and works on shared site state:
    /// Settings.Current, the global database and files under the web root. Every path helper calls
    /// Server.MapPath through HttpContext.Current, so they only work inside a request.
    /// </summary>
    public class Patch : AdminPage
    {
        /// <summary>
        /// Highest step InstallPatch knows, and it must equal the top case of the switch.
        /// Page_PreRender hides the button once Version reaches it, and Page_Load sets a Version of
        /// 0 straight to it. If it is raised without a matching case, the next click falls into the
        /// default branch, which warns and leaves Version unchanged.
        /// </summary>
        public const int LatestVersion = 548;
        /// <summary>
        /// Master page file name, resolved under /fr/ and /en/ by the path helpers and passed
        /// directly to ReplaceInBothLang.
        /// </summary>
        private const string MasterPageName = "MP.Master";
        /// <summary>
        /// These two paths are relative to each language folder, so "emails/Email.Master" resolves
        /// to /fr/emails/Email.Master and /en/emails/Email.Master.
        /// </summary>
        private const string MasterPageEmail = "emails/Email.Master";
        private const string PageEmail = "emails/default.aspx";

        /// <summary>
        /// UTF-8 with a byte order mark. Within this class _ReplaceText reads and writes with it,
        /// while ReplaceInBothLang and ReplaceInBothLangRegEx use Encoding.UTF8 instead.
        /// </summary>
        public static Encoding FileEncoding = new UTF8Encoding(true);

        /// <summary>
        /// Install button: Page_PreRender sets its visibility and caption, and its click handler
        /// runs the next step.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button cmdApplyUpdate;

        #region Private Properties

        /// <summary>
        /// Step number last applied, read from the site settings. A value of 0 means the settings
        /// never received a version, and Page_Load treats that as fully up to date.
        /// </summary>
        protected static int CurrentVersion
        {
            get
            {
                return Settings.Current.Version;
            }
        }

        /// <summary>
        /// Gives permissionToAssign to every employee who holds permissionRequired and leaves
        /// everyone else alone. The result of SetFlags replaces the employee's permissions. Each
        /// matching employee is upserted and counted even if they already had the flag, so the
        /// reported count is the number of holders of permissionRequired, not the number of real
        /// changes. A count of 0 is reported as NOP.
        /// </summary>
        private static void AssignPermissionToAllEmployee(Permission permissionToAssign, Permission permissionRequired)
        {
            var countEmployeesModified = 0;
            var databaseEmployee = GlobalDb.DefaultNotNull.Employees;
            foreach (Employee employee in databaseEmployee.Find())
            {
                if (employee.HasPermission(permissionRequired))
                {
                    employee.Permissions = employee.Permissions.SetFlags(permissionToAssign);

                    databaseEmployee.Upsert(employee);
                    countEmployeesModified++;
                }
            }

            ReportOperation(countEmployeesModified, $"Permission {permissionToAssign} assign à {countEmployeesModified} employé(s)");
        }

        /// <summary>
        /// These helpers return the mapped /fr/ then /en/ paths for a fixed page name. They do not
        /// check that the files exist; they only supply target lists for FileManipulation
        /// operations.
        /// </summary>
        private static List<string> GetProductPages()
        {
            return GetFilesInBothLang("Product.aspx");
        }

        private static List<string> GetListingPages()
        {
            return GetFilesInBothLang("Listing.aspx");
        }

        private static List<string> GetMasterPages()
        {
            return GetFilesInBothLang(MasterPageName);
        }

        private static List<string> GetPaymentPages()
        {
            return GetFilesInBothLang("POS_Caisse.aspx");
        }

        /// <summary>
        /// Single-language lists let a step write different content per language, as step 481 does
        /// when it adds the fr-ca moment locale only to the French bundle.
        /// </summary>
        private static List<string> GetMasterPagesFr()
        {
            return new List<string>
            {
                HttpContext.Current.Server.MapPath("/fr/" + MasterPageName),
            };
        }

        private static List<string> GetMasterPagesEn()
        {
            return new List<string>
            {
                HttpContext.Current.Server.MapPath("/en/" + MasterPageName),
            };
        }

        /// <summary>
        /// Maps a file at the site root, so "robots.txt" becomes the physical path of /robots.txt.
        /// It is wrapped in a one-item list so it fits OperationInFiles.
        /// </summary>
        private static List<string> GetRootFile(string fileName)
        {
            return new List<string>
            {
                HttpContext.Current.Server.MapPath("/" + fileName),
            };
        }

        /// <summary>
        /// Runs one FileManipulation operation over the given files and passes the boolean from
        /// OperationInFiles to the bool overload of ReportOperation. True gives a success message
        /// with the patch number; false gives NOP.
        /// </summary>
        public static void ReportFileOperation(Oblelor.IO.FileManipulation.Operation operation, List<string> files, string msg)
        {
            ReportOperation(Oblelor.IO.FileManipulation.OperationInFiles(operation, files), msg);
        }

        /// <summary>
        /// Builds the French then the English path for a page, e.g. "Listing.aspx" gives the mapped
        /// /fr/Listing.aspx and /en/Listing.aspx.
        /// </summary>
        private static List<string> GetFilesInBothLang(string pageName)
        {
            var files = new List<string>();
            foreach (var lang in new string[] { "fr", "en" })
            {
                files.Add(HttpContext.Current.Server.MapPath($"/{lang}/" + pageName));
            }
            return files;
        }

        #endregion

        #region Replace Text

        /// <summary>
        /// Plain text replace in the fr and en copies of a page. A copy is rewritten only if it
        /// exists, passes the optional condition on its full text, and contains the search string;
        /// every occurrence is then replaced. Returns true when at least one copy was written, so
        /// callers can tell an edit from a no-op. Missing files are skipped silently.
        /// </summary>
        private static bool ReplaceInBothLang(string pageName, string search, string replace, Func<string, bool> condition = null)
        {
            var result = false;
            foreach (string lang in new string[] { "fr", "en" })
            {
                string filename = HttpContext.Current.Server.MapPath($"/{lang}/" + pageName);
                if (File.Exists(filename))
                {
                    string text = File.ReadAllText(filename, Encoding.UTF8);
                    if ((condition == null) || condition(text))
                    {
                        if (text.Contains(search))
                        {
                            File.WriteAllText(filename, text.Replace(search, replace), Encoding.UTF8);
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Case-insensitive regex replace in the fr and en copies of a page. With
        /// isLimitedToOneReplacement true, a copy changes only when the pattern matches exactly
        /// once, so a page with zero or several matches stays untouched. With false, every match is
        /// replaced. A file is written only when the result differs from the original, and the
        /// method returns true if either copy was written.
        /// </summary>
        private static bool ReplaceInBothLangRegEx(string pageName, string regExSearch, string replace, bool isLimitedToOneReplacement = true)
        {
            // Without RegexOptions.Singleline, '.' stops at line ends. A pattern such as
            // "(<input)(.*)txtNewsletter(.*)/>" therefore only matches within one line.
            var regEx = new System.Text.RegularExpressions.Regex(regExSearch, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var result = false;
            foreach (var lang in new string[] { "fr", "en" })
            {
                string filename = HttpContext.Current.Server.MapPath($"/{lang}/" + pageName);
                if (File.Exists(filename))
                {
                    var content = File.ReadAllText(filename, Encoding.UTF8);
                    var matches = regEx.Matches(content);
                    // Example: a page with two matching <input> lines is skipped entirely when the
                    // limit is on, but both lines are replaced when the caller passes false.
                    if (!isLimitedToOneReplacement || matches.Count == 1)
                    {
                        var newContent = regEx.Replace(content, replace);
                        if (newContent != content)
                        {
                            File.WriteAllText(filename, newContent, Encoding.UTF8);
                            result = true;
                        }
                    }
                }

            }
            return result;
        }

        #endregion

        #region Patch operations

        /// <summary>
        /// Repairs products whose ReInventoryIdProduct points outside their own matrix group. The
        /// set starts with the ids of products that have positive Volume. It then loses every id
        /// that some product uses as its ReInventoryIdProduct, leaving volume products that nothing
        /// re-inventories into. Each product is checked by FixBulkMatrixOnProduct and saved only
        /// when that returns true. The number saved is returned for ReportOperation.
        /// </summary>
        private static int FixBulkMatrixIssue()
        {
            var products = Product.FindAll();
            var productWithVolume = new HashSet<int>(products.Where(p => p.Volume > 0).Select(p => p.Id));

            // Reduce the collection of product to process (optimisation only)
            foreach (var product in products)
            {
                // Example: product 1 (Volume 5, ReInventoryIdProduct 2) and product 2 (Volume 3,
                // no link) start the set as {1, 2}. Removing product 1's target 2 leaves {1}.
                productWithVolume.Remove(product.ReInventoryIdProduct);
            }

            var countModified = 0;
            foreach (var product in products)
            {
                if (FixBulkMatrixOnProduct(product, productWithVolume))
                {
                    product.Save();
                    countModified++;
                }
            }

            return countModified;
        }

        /// <summary>
        /// Decides whether one product's re-inventory link must change and changes the object in
        /// memory; the caller saves it when this returns true. A zero link needs no check. A link
        /// to a product that Product.Cache cannot find is cleared to 0. A link inside the same
        /// GroupByKey is kept. Otherwise the product must be in the set, its group must hold
        /// exactly two products, both with positive Volume, and the other product must also be in
        /// the set. Only then is the link moved to that other product. Every other case returns
        /// false.
        /// </summary>
        private static bool FixBulkMatrixOnProduct(Product product, HashSet<int> lstProductsNotReInventory)
        {
            if (product.ReInventoryIdProduct == 0) return false;
            var productWithReInventory = Product.Cache(product.ReInventoryIdProduct);
            if (productWithReInventory == null)
            {
                product.ReInventoryIdProduct = 0;
                return true;
            }

            if (productWithReInventory.GroupByKey == product.GroupByKey) return false; // expected situation

            if (!lstProductsNotReInventory.Contains(product.Id)) return false;

            var groupOf = DatabaseInterface.GetGroupOf(product.GroupByKey, true);
            // Only two-product groups are handled, so "the other product" is unambiguous. A null
            // group or a group of any other size leaves the link as it is.
            if (groupOf != null && groupOf.Count == 2)
            {
                // Check if both product has volume
                if (groupOf.All(p => p.Volume > 0))
                {
                    // Find the other product
                    var withoutVolume = groupOf.First(p => p.Id != product.Id);

                    if (lstProductsNotReInventory.Contains(withoutVolume.Id))
                    {
                        // Logged under "fix-bulk" before the link changes, recording the product,
                        // its old target and its new target with their ids and titles.
                        LogFile.LogJson("fix-bulk", new
                        {
                            idProduct = product.Id,
                            product.TitleFull,
                            idProductVolume = productWithReInventory.Id,
                            productVolume = productWithReInventory.TitleFull,
                            idProductNothingVolume = withoutVolume.Id,
                            productNothingVolume = withoutVolume.TitleFull,
                        }, true, true);
                        product.ReInventoryIdProduct = withoutVolume.Id;
                        return true;

                    }
                }
            }

            return false;
        }

        #endregion

        #region Install Steps

        /// <summary>
        /// Applies a single numbered step and records it as the current Version. Every implemented
        /// case ends with goto case 999, which calls SetVersionTo(version) and returns. A step that
        /// throws therefore leaves Version unchanged, and the same step is offered again, although
        /// file or database changes made before the exception remain. Cases never fall into one
        /// another: calling this for 540 runs only 540. An unknown number reaches default, which
        /// warns without touching Version.
        /// </summary>
        public static void InstallPatch(int version)
        {
            // Logged before any check, so every attempt leaves a trace, including one that fails
            // on settings.
            LogFile.LogJson("patch-apply", new { version }, false, false);
            var db = GlobalDb.DefaultNotNull;
            var settings = Settings.Current;

            // Several cases and SetVersionTo need Settings.Current. A null value aborts the step
            // before anything changes, and cmdApplyUpdate_Click catches the exception.
            if (settings == null)
            {
                throw new OblelorException("Setting cannot be loaded");
            }

            // Runs before every step, whatever the version. If Products has no Data column, the
            // DataBinary column is renamed to Data. The IF guard makes this a no-op once the
            // rename has happened, and the result is not checked.
            Sql.ExectSqlDontCare(@"IF COL_LENGTH('Products','Data') IS NULL
EXEC sp_rename 'Products.DataBinary', 'Data', 'COLUMN';", null);

            switch (version)
            {
                // Creates the ApiKeys table with an identity id, a token column and a binary data
                // column. Version then becomes 548, the current LatestVersion.
                case 548:
                    // Table des clés API
                    Sql.ExectSql(@"CREATE TABLE [dbo].[ApiKeys](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[Token] [varchar](100) NOT NULL,
	[Data] [varbinary](max) NULL,
 CONSTRAINT [PK_ApiKeys] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");
                    AddNotifyMessage("Table des clés API");
                    goto case 999;

                // The Roles identity is seeded at 100 with step 1, so new rows get ids 100, 101,
                // and so on.
                case 547:
                    // Table des roles
                    Sql.ExectSql(@"CREATE TABLE [dbo].[Roles](
	[Id] [int] IDENTITY(100,1) NOT NULL,
	[Data] [varbinary](max) NULL,
 CONSTRAINT [PK_Roles] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");
                    AddNotifyMessage("Table des roles/permissions");
                    goto case 999;

                // Adds $event so the Vue click event reaches ProductNotificationSet. The updated
                // text no longer contains the search string, so running the step again finds
                // nothing to replace.
                case 546:
                    // Notification produit en inventaire (event)
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace(@"@click=""ProductNotificationSet(false)", @"@click=""ProductNotificationSet(false, $event)", null), GetProductPages(), "Notification produit en inventaire (event)");
                    goto case 999;

                // Deletes the two contact form scripts; each deletion reports itself, or NOP if
                // the file is missing.
                case 545:
                    DeleteRelativePath("/js/components/formulaire-contact-fr.js");
                    DeleteRelativePath("/js/components/formulaire-contact-en.js");
                    goto case 999;

                // Renames the lowercase 'version' key to 'Version', the key that SetVersionTo
                // writes.
                case 544:
                    // Rétrocompatibilité de la variable.
                    Sql.ExectSql("update settings set [key] = 'Version' where [key] = 'version'");
                    UserMessage.AddMessage(MsgCategory.Oblelor, "Standardisation de la variable 'Version'");
                    goto case 999;

                // Reports how many products FixBulkMatrixIssue saved, or NOP when none.
                case 543:
                    ReportOperation(FixBulkMatrixIssue(), "Product matrice corrigé");
                    goto case 999;
                
                // Removes the FiltersActive placeholder from listing pages by replacing it with an
                // empty string.
                case 542:
                    // Enlever FiltersActive
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace("<%= FiltersActive %>", "", null), GetListingPages(), "Enlever FiltersActive");
                    goto case 999;

                // Makes the same year-to-token swap that step 539 makes in the master pages, here
                // only in the root default.aspx.
                case 541:
                    // Mettre à date en texte configurable
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace("<%= DateTime.Today.Year %>", "<t>YearCurrent</t>", null), GetRootFile("default.aspx"), "Mettre à date en texte configurable");
                    goto case 999;

                // Removes the whole /newsletter folder with its contents. A missing folder is
                // reported rather than treated as an error.
                case 540:
                    // Effacer répertoire newsletter
                    var newsletterPath = HttpContext.Current.Server.MapPath("/newsletter");
                    if (Directory.Exists(newsletterPath))
                    {
                        Directory.Delete(newsletterPath, true);
                        UserMessage.AddMessage(MsgCategory.Success, "effacement du répertoire newsletter");
                    }
                    else
                    {
                        UserMessage.AddMessage(MsgCategory.Oblelor, "pas de répertoire newsletter");
                    }
                    goto case 999;

                case 539:
                    // Configuration du nom de la compagie, fin de copyright et texte du footer
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace("<%= DateTime.Today.Year %>", "<t>YearCurrent</t>", null), GetMasterPages(), "Mettre à date en texte configurable");
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace(@"<%= Settings.Current.Name %>", "<t>CompanyName</t>", null), GetMasterPages(), "Mettre le nom de la compagnie en texte configurable");
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace("TOUS DROITS RÉSERVÉS", "<t>AllRightReserves</t>", null), GetMasterPages(), "Mettre le copyright en texte configurable");
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace("All rights reserved", "<t>AllRightReserves</t>", null), GetMasterPages(), "Mettre le copyright en texte configurable");
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace(@"<img src=""<%=LogoUrl%>""  alt=""<%=Settings.Current.Name%>"" />", "<h>Logo</h>", null), GetMasterPages(), "Mettre le logo en texte configurable");

                    goto case 999;

                // The barcode line is inserted after the product code only while the page lacks
                // "GlobalBarcode", so a second run adds nothing.
                case 538:
                    // Code de produit traductible #35173
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace("Code de produit:", "<t>GlobalProductCode</t>:", null), GetProductPages(), "Code de produit traductible");
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace("Product Code:", "<t>GlobalProductCode</t>:", null), GetProductPages(), "Code de produit traductible");
                    ReportFileOperation(Oblelor.IO.FileManipulation.InsertAfter("{{productData.Code}}</div>", @"
<div v-if=""productData.Barcode""><br /><t>GlobalBarcode</t>: {{productData.Barcode}}</div>", str => !str.Contains("GlobalBarcode")), GetProductPages(), "Code de produit traductible");
                    goto case 999;

                // Replacing the attribute with an empty string removes the v-if. The element then
                // renders whatever the photo count or matrix filters.
                case 537:
                    // Retirer la limite de photo en mode matrice (page produit) #35172
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace(@"v-if=""productData.Photos.length > 1 && (matrixFilters == null || productData.Photos.length <= 9)""", "", null), GetProductPages(), "Enlever la limite de photo (page produit)");
                    goto case 999;

                // These settings are cleared after step 491 has copied both texts into the custom
                // texts. The texts survive only if steps run in ascending order.
                case 536:
                    // Vide le message en bas des paniers si il y en avait un
                    DeleteSettings("MessageCartFooter");
                    DeleteSettings("MessageCartFooterTitle");
                    goto case 999;

                // The number of rows updated drives ReportOperation, so 0 rows reports NOP.
                case 535:
                    // Transaction avec livraison locale ne devrait pas imprimer d'étiquettes
                    ReportOperation(Sql.ExectSql("update [order] set ShipSticker = 0 where DeliveryOption = 6 and ShipSticker = 1"), "Transaction avec livraison locale ne devrait pas imprimer d'étiquettes");
                    goto case 999;

                // The lazy "(?:.|\n)*?" group crosses line breaks but ends at the first
                // </template> after the wish-list opening tag. Only that template's body is
                // rewritten.
                case 534:
                    /// Ajouter à la liste de souhait configurable
                    ReportFileOperation(FileManipulation.ReplaceRegEx("<template v-if=\"wishList\">((?:.|\\n)*?)<\\/template>", @"<template v-if=""wishList"">
                        <span v-show=""!isInWishList(productData)"" @click=""wishListAdd(productData, $event)""><h>WishlistAdd</h></span>
                        <span v-show=""isInWishList(productData)"" @click=""wishListRemove(productData, $event)""><h>WishlistRemove</h></span>
                    </template>"), GetProductPages(), "Ajouter à la liste de souhait configurable");
                    goto case 999;

                // Reads only Branch stores. A store whose Normal hours array has exactly eight
                // entries loses the first entry and is saved, so eight entries become the last
                // seven. Stores without hours, or with any other length, are skipped.
                case 533:
                    // Correction des heures d'ouvertures
                    var count533 = 0;
                    foreach (var store in db.Stores.Find(Store.StoreType.Branch))
                    {
                        var times = store.OpeningHours?.Normal;
                        if (times != null)
                        {
                            if (times.Length == 8)
                            {
                                times = times.Skip(1).ToArray(); // remove firt element
                                store.OpeningHours.Normal = times;
                                store.Save();
                                count533++;
                            }
                        }
                    }

                    ReportOperation(count533, "Correction des heures d'ouvertures)");
                    goto case 999;

                // For customers with a non-blank Company whose FirstName starts with it, the
                // company prefix is cut and spaces and hyphens are trimmed from both ends.
                // Example: Company "Acme" and FirstName "Acme - Bob" give Substring(4) = " - Bob",
                // trimmed to "Bob".
                case 532:
                    // Correction des noms d'utilisateurs
                    var count532 = 0;

                    foreach (Pos.Shared.Customer customer in db.Customers.Find())
                    {
                        if (!string.IsNullOrWhiteSpace(customer.Company))
                        {
                            // The "== true" also skips a null FirstName, because ?. yields null
                            // and null == true is false.
                            if (customer.FirstName?.StartsWith(customer.Company) == true)
                            {
                                customer.FirstName = customer.FirstName.Substring(customer.Company.Length).Trim(" -".ToCharArray());

                                customer.Save();
                                count532++;
                            }
                        }
                    }

                    ReportOperation(count532, "Correction des noms des clients (nom de companies)");
                    goto case 999;

                // DeleteRelativePath reports either a deletion or NOP per file, so pages that are
                // already gone do not fail the step.
                case 531:
                    // Enlever les pages qui n'ont pas servie à tout le monde
                    DeleteRelativePath("/admin/patch/Patch308.aspx");
                    DeleteRelativePath("/admin/import/ImportHistory.aspx");
                    goto case 999;

                // Each DeleteSettings call reports separately: a deleted row, or NOP when the key
                // was absent.
                case 530:
                    // Enlever les configuration pour les pages modifiés en Vue et en fr/en
                    DeleteSettings("IdentifierRegEx");
                    DeleteSettings("MemberItemsAdded");
                    DeleteSettings("IdentifierConsecutiveLast");
                    DeleteSettings("IdentifierConsecutive");
                    DeleteSettings("MemberDefaultGroup");
                    goto case 999;

                // The translation cache is flushed after the stored key changes, so cached texts
                // are dropped rather than kept from before the rename.
                case 529:
                    // Ajustement de  la variable pour le translation.
                    var countSetting529 = Sql.ExectSql("update settings set [key] = '_CustomTextsServer' where [key] ='_CustomTexts'");
                    Translation.FlushCache();
                    UserMessage.AddMessage(MsgCategory.Oblelor, "Renommage de la variable _CustomTexts en _CustomTextsServer");
                    goto case 999;

                // Makes the same three replacements that step 527 makes in the email master page,
                // here in the email content page. Return values are ignored, so the same message
                // appears whether or not anything changed.
                case 528:
                    // Configuration dans le courriel client
                    ReplaceInBothLang(PageEmail, "Settings.Current.Name", "CompanyName");
                    ReplaceInBothLang(PageEmail, "Settings.Current.WebSite", "WebSite");
                    ReplaceInBothLang(PageEmail, "DatabaseInterface.ActiveStoresOnline.First().UrlLogo", "UrlLogo");

                    UserMessage.AddMessage(MsgCategory.Oblelor, "Variables dans les courriel des clients (1/2)");
                    goto case 999;

                case 527:
                    // Configuration dans le courriel client
                    ReplaceInBothLang(MasterPageEmail, "Settings.Current.Name", "CompanyName");
                    ReplaceInBothLang(MasterPageEmail, "Settings.Current.WebSite", "WebSite");
                    ReplaceInBothLang(MasterPageEmail, "DatabaseInterface.ActiveStoresOnline.First().UrlLogo", "UrlLogo");

                    UserMessage.AddMessage(MsgCategory.Oblelor, "Variables dans les courriel des clients (1/2)");
                    goto case 999;

                // Adds a nullable cost column, so existing order lines get NULL. SQL Server
                // rejects adding the same column a second time.
                case 526:
                    // Ajouter les coûtants par produit
                    Sql.ExectSql("ALTER TABLE orderline ADD Cost money NULL");
                    UserMessage.AddMessage(MsgCategory.Oblelor, "Ajouter les coûtants par produit");
                    goto case 999;

                // Replaces the "Oblelor().load(" call spelling with "oblelor.load(" in both master
                // pages.
                case 525:
                    // oblelor.load
                    ReportFileOperation(Oblelor.IO.FileManipulation.Replace("Oblelor().load(", "oblelor.load("), GetMasterPages(), "oblelor.load");
                    goto case 999;

                // Inserts a filter menu before the brand filter placeholder in listing pages. The
                // guard looks for "filter-discount-product", which the inserted
                // "<filter-discount-products>" contains, so a second run does nothing.
                case 524:
                    // Filtre par nouveauté/rabais
                    ReportFileOperation(FileManipulation.InsertBefore("<%= RenderFilterByBrand %>", @"                <nav class=""menu-filter"">
                    <h3 class=""filter-title""><t>FilterOptions</t></h3>
                    <filter-new-products></filter-new-products>
                    <filter-discount-products></filter-discount-products>
                    <filter-in-stock></filter-in-stock>
                </nav>
                ", html => !html.Contains("filter-discount-product")), GetListingPages(), "Filtre par nouveauté/rabais/en inventaire");
                    goto case 999;

                // The added $event lets addToCart receive the click event. Each search text ends
                // in ")", so calls that were already updated do not match again.
                case 523:
                    /// Erreur ajout au panier
                    ReportFileOperation(FileManipulation.Replace("addToCart(p)", "addToCart(p, $event)"), GetListingPages(), "Erreur ajout au panier (page liste)");
                    ReportFileOperation(FileManipulation.Replace("addToCart(productData)", "addToCart(productData, $event)"), GetProductPages(), "Erreur ajout au panier (page produit)");
                    goto case 999;

                // The search string contains literal CRLF line breaks and tab indentation. It only
                // matches files saved with exactly that layout; any other layout leaves the page
                // unchanged and reports NOP.
                case 522:
                    /// Image de produit plus haut résolution #35065
                    ReportFileOperation(FileManipulation.Replace("<div class=\"col\" style=\"flex-grow: 0;\">\r\n\t\t\t\t\t\t<img :src=\"promotion.ImageUrl\"/>\r\n\t\t\t\t\t</div>",
                        "<div class=\"col\" style=\"flex-grow: 0;\" :class=\"{ 'col-12' : promotion.IdImage }\">\r\n\t\t\t\t\t\t<img :src=\"promotion.ImageUrl\"/>\r\n\t\t\t\t\t</div>"), GetListingPages(), "Image de produit plus haut résolution");
                    goto case 999;

                case 521:
                    // Sticker editor v2
                    DeleteSettings("StickerEditorV2");
                    goto case 999;

                // Deletes a single file; a missing file reports NOP.
                case 520:
                    DeleteFile(HttpContext.Current.Server.MapPath("/i/img.ashx"));
                    goto case 999;

                // Removes two directories through Util.DeleteDirectory and posts one message for
                // both.
                case 519:
                    /// Effacer répertoire wkhtmltopdf
                    Util.DeleteDirectory(HttpContext.Current.Server.MapPath("/wkhtmltopdf"));
                    Util.DeleteDirectory(HttpContext.Current.Server.MapPath("/App_Data/wkhtmltopdf"));
                    UserMessage.AddMessage(MsgCategory.Oblelor, "Effacer répertoire wkhtmltopdf");
                    goto case 999;

                // Session table keyed by a key of up to 100 characters, with a value of up to 1000
                // bytes, an expiration date and a Sliding integer.
                case 518:
                    /// Ajouter de la table pour les sessions
                    Sql.ExectSql(@"CREATE TABLE [dbo].[Sessions](
	[key] [varchar](100) NOT NULL,
	[value] [varbinary](1000) NOT NULL,
	[Expiration] [datetime] NOT NULL,
	[Sliding] [int] NOT NULL,
 CONSTRAINT [PK_Table_Key] PRIMARY KEY CLUSTERED 
(
	[key] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]");
                    UserMessage.AddMessage(MsgCategory.Oblelor, "Ajouter de la table pour les sessions");
                    goto case 999;

                // Adds Disallow lines for the base listing and product pages just above the admin
                // rule. The guard on "product.aspx" is case-sensitive and matches the inserted
                // lowercase text, so the block is added only once.
                case 517:
                    /// Robots.txt blocker page de base, les pages avec ID seulement
                    ReportFileOperation(FileManipulation.InsertBefore("Disallow: /admin/", @"Disallow: /fr/Listing.aspx
Disallow: /en/Listing.aspx
Disallow: /fr/product.aspx
Disallow: /en/product.aspx
", str => !str.Contains("product.aspx")), GetRootFile("robots.txt"), "Robots.txt blocker page de base");
                    goto case 999;

                // Each Append runs only while robots.txt lacks that agent's name. The two blocks
                // are added independently, and neither is added twice.
                case 516:
                    /// Robots.txt banish PetalBot.
                    ReportFileOperation(FileManipulation.Append(@"

User-agent: PetalBot
Disallow: /", str => !str.Contains("PetalBot")), GetRootFile("robots.txt"), "Robot PetalBot banni");

                    /// Robots.txt banish Bytespider.
                    ReportFileOperation(FileManipulation.Append(@"

User-agent: Bytespider
Disallow: /", str => !str.Contains("Bytespider")), GetRootFile("robots.txt"), "Robot Bytespider banni");
                    goto case 999;

                // Raises the primary picture's data-size from 500 to 750 in product pages.
                case 515:
                    /// Image de produit plus haut résolution #34624
                    ReportFileOperation(FileManipulation.Replace("id=\"imgPicturePrimary\" data-size=\"500\"", "id=\"imgPicturePrimary\" data-size=\"750\""), GetProductPages(), "Image de produit plus haut résolution");
                    goto case 999;

                case 514:
                    /// Effacer NReco.PdfGenerator.dll
                    DeleteFile(HttpContext.Current.Server.MapPath("/bin/NReco.PdfGenerator.dll"));
                    goto case 999;

                // Stores this step number as VersionRequired and shows it to the user.
                case 513:
                    // Vérifier si le package installer contient aussi les options tar
                    SetRequiredVersionUpdate(version, "Tar option");
                    goto case 999;

                case 512:
                    // Liens vers redirect effacé, on
                    DeleteRelativePath("/redirect/default.aspx");
                    goto case 999;

                // Employees holding Manager_Information also receive Manager_Site, in the same way
                // step 484 gave them Manager_Administration.
                case 511:
                    AssignPermissionToAllEmployee(Permission.Manager_Site, Permission.Manager_Information);
                    goto case 999;

                case 510:
                    // Logo nom de la compagnie en texte configurable
                    ReportFileOperation(FileManipulation.Replace(@"<img src=""<%=LogoUrl%>""  alt=""<%=Settings.Current.Name%>"" />", "<h>Logo</h>"), GetMasterPages(), "Replacement du logo");
                    goto case 999;

                case 509:
                    // Copyright en texte configurable
                    ReportFileOperation(FileManipulation.ReplaceRegEx("<span>.*©.*DateTime.Today.Year.*</span>", "<span>© <t>YearCurrent</t> <t>CompanyName</t> - <t>AllRightReserves</t></span>"), GetMasterPages(), "Replacement du copyright");
                    goto case 999;

                // The later edits depend on the first. If no script bundle tag was replaced, the
                // notify script stays, no success message appears, and the jump to case 999 still
                // records the step as applied.
                case 508:
                    // Remplacement des références vers les scripts
                    var files = GetMasterPages();
                    var isOperationSuccessful = FileManipulation.OperationInFiles(FileManipulation.ReplaceRegEx("<script src=\"https://cdn.jsdelivr.net/combine/npm.*</script>", "<%= JavaScriptScriptsInclude %>"), files);
                    if (!isOperationSuccessful)
                    { goto case 999; }

                    FileManipulation.OperationInFiles(FileManipulation.Remove(@"<script src=""https://www.oblelor.com/cdn/notify.min.js""></script>"), files);
                    UserMessage.AddMessage(MsgCategory.Success, "Remplacement des références javascript");
                    goto case 999;

                // Finds the gift card specifications by ids stored in settings and orders them 10,
                // 11 and 12 in the sequence From, To, Message. A specification that cannot be
                // found is skipped without error.
                case 507:
                    // Locale, text de gift card #35812
                    var specification1 = db.Specifications.Get(settings.GetAsInt("GiftIdSpecificationFrom"));
                    if (specification1 != null)
                    {
                        specification1.Order = 10;
                        db.Specifications.Upsert(specification1);
                    }

                    var specification2 = db.Specifications.Get(settings.GetAsInt("GiftIdSpecificationTo"));
                    if (specification2 != null)
                    {
                        // required because message below is \r not \n
                        specification2.Label = new Bilingual("À", "To");
                        specification2.Order = 11;
                        db.Specifications.Upsert(specification2);
                    }

                    var specification3 = db.Specifications.Get(settings.GetAsInt("GiftIdSpecificationMessage"));
                    if (specification3 != null)
                    {
                        specification3.Order = 12;
                        db.Specifications.Upsert(specification3);
                    }

                    UserMessage.AddMessage(MsgCategory.Success, "Correction de la spécifications");
                    goto case 999;

                // Step with no work. Nop only posts a message, and case 999 still advances
                // Version.
                case 506:
                    // Nop;
                    Nop();
                    goto case 999;

                // Drops the title and idFrom columns, then makes the data column a nullable
                // varbinary(max).
                case 505:
                    // Supprime colones de la table message
                    DropColumn("messages", "title");
                    DropColumn("messages", "idFrom");
                    Sql.ExectSql("ALTER TABLE messages ALTER COLUMN data varbinary(MAX) NULL");
                    UserMessage.AddMessage(MsgCategory.Success, "Message d'employée, enlevé les colones non utilisés");
                    goto case 999;

                case 504:
                    // Carte cadeau message de
                    Sql.ExectSql("ALTER TABLE dbo.Gift ADD [to] nvarchar(255) NULL");
                    UserMessage.AddMessage(MsgCategory.Success, "Carte cadeau avec message 'de'");
                    goto case 999;

                // Uses db.Specifications, so the Specifications table created in step 499 must
                // already exist.
                case 503:
                    // Message cadeau
                    SpecificationSubDbExt.EnsureGiftCardExist(db.Specifications, settings);
                    UserMessage.AddMessage(MsgCategory.Success, "Specification pour carte cadeau");
                    goto case 999;

                case 502:
                    // Message cadeau
                    Sql.ExectSql("ALTER TABLE dbo.Gift ADD [From] nvarchar(255) NULL, Message nvarchar(2000) NULL");
                    UserMessage.AddMessage(MsgCategory.Success, "Carte cadeau avec message");
                    goto case 999;

                // Replaces the bare words "Appliquer" and "Suivez-nous" with translation tags in
                // both master pages. Every occurrence in those files is replaced, not only the
                // ones in the newsletter footer.
                case 501:
                    // Translate message header newsletter en bas de page
                    ReplaceInBothLang(MasterPageName, "Appliquer", "<t>Apply</t>");
                    ReplaceInBothLang(MasterPageName, "Suivez-nous", "<t>FollowUs</t>");
                    goto case 999;

                case 500:
                    // Remove Note in settings
                    DeleteSettings("ReservationDisplayNoteLegacy");
                    goto case 999;

                // Specifications table with an identity id and a binary data column.
                case 499:
                    // Ajouter une table pour les spécifications de produit
                    Sql.ExectSql(@"CREATE TABLE [dbo].[Specifications](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Data] [varbinary](max) NULL,
 CONSTRAINT [PK_Specification] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");
                    AddNotifyMessage("Spécification de produit");
                    goto case 999;

                case 498:
                    // Remove ShippingMode
                    DeleteSettings("ShippingMode");
                    goto case 999;

                case 497:
                    // Version requise, modification sur product (specifications)
                    SetRequiredVersionUpdate(version, "Product avec spécification du client");
                    goto case 999;

                case 496:
                    // text de disponibilité configurable #34302
                    ReportFileOperation(FileManipulation.Replace("Disponible à partir du", "<t>AvailableFrom</t>"), GetProductPages(), "page produit texte de disponibilité configurable (fr)");
                    ReportFileOperation(FileManipulation.Replace("Available from du", "<t>AvailableFrom</t>"), GetProductPages(), "page produit texte de disponibilité configurable (en)");
                    goto case 999;

                case 495:
                    // Évènement abandonné, table de l'ancienne version
                    Sql.ExectSqlDontCare("drop table CalendarEvents");
                    goto case 999;

                // Order matters here. The txtNewsletterName input line is deleted first, because
                // the next pattern "txtNewsletter" would also match it and turn it into a second
                // subscribe component. Each call passes false so every matching line is handled.
                // The div patterns then delete the subscribe button and the three result messages.
                case 494:
                    // Changement pour l'abonnement à l'infolettre
                    ReplaceInBothLangRegEx(MasterPageName, "(<input)(.*)txtNewsletterName(.*)/>", "", false);
                    ReplaceInBothLangRegEx(MasterPageName, "(<input)(.*)txtNewsletter(.*)/>", @"<newsletter-subscribe></newsletter-subscribe>", false);
                    ReplaceInBothLangRegEx(MasterPageName, "(<div)(.*)cmdNewsletter(.*)</div>", "", false);
                    ReplaceInBothLangRegEx(MasterPageName, "(<div)(.*)newsletter-result-invalid\"(.*)</div>", "", false);
                    ReplaceInBothLangRegEx(MasterPageName, "(<div)(.*)newsletter-result-added\"(.*)</div>", "", false);
                    ReplaceInBothLangRegEx(MasterPageName, "(<div)(.*)newsletter-result-not-added\"(.*)</div>", "", false);
                    UserMessage.AddMessage(MsgCategory.Oblelor, "Conversion pour l'abonnement à l'infolettre");

                    goto case 999;

                // Only posts a message; nothing changes, but Version still advances.
                case 493:
                    // Clients garde la liste des codes uniques utilisés
                    UserMessage.AddMessage(MsgCategory.Oblelor, "Clients garde la liste des codes uniques utilisés");
                    goto case 999;

                // Replaces the server-rendered video placeholder with an empty div whose id is
                // "videos" in product pages.
                case 492:

                    // Ajout fix pour iphone avec les matrices avec videos
                    ReportFileOperation(FileManipulation.Replace(@"<%= Videos %>", @"<div id=""videos""></div>"), GetProductPages(), "Ajout fix pour iPhone avec les matrices avec videos");
                    goto case 999;

                // Moves the two cart footer texts from private settings into the server-side
                // custom texts. Each text is parsed from JSON into a Bilingual and added only when
                // it is not empty. The custom texts are saved only if at least one was added, and
                // the count (0, 1 or 2) is reported. The old settings stay until step 536 deletes
                // them.
                case 491:
                    // Convertir les footers de cart en Bilingual
                    var countConvert491 = 0;
                    var messageCartFooter = Bilingual.FromJson(settings.GetPrivate("MessageCartFooter"));
                    var customTexts = CustomTexts.LoadFromSetting(thisServer: true);
                    if (!messageCartFooter.IsEmpty)
                    {
                        customTexts.Add("MessageCartFooter", messageCartFooter);
                        countConvert491++;
                    }

                    var messageCartFooterTitle = Bilingual.FromJson(settings.GetPrivate("MessageCartFooterTitle"));
                    if (!messageCartFooterTitle.IsEmpty)
                    {
                        customTexts.Add("MessageCartFooterTitle", messageCartFooterTitle);
                        countConvert491++;
                    }

                    if (countConvert491 > 0)
                    {
                        customTexts.SaveToSetting();
                    }

                    ReportOperation(countConvert491, "Conversion du texte pour le bas des paniers");
                    goto case 999;

                // Estimates each employee's creation and last connection dates from their earliest
                // and latest punch. Ids with no matching employee are skipped. Leaving through
                // goto inside the using blocks still disposes the reader, command and connection
                // before case 999 runs.
                case 490:
                    // Prendre le min et le max d'un employé, via le Punch pour estimer date de création et connexion
                    var countEmp490 = 0;

                    using (var connection = Sql.GetConnection())
                    using (var command = Sql.CreateCommand(connection, "select idEmployee, min(date) min, max(date) max from Punchs group by idEmployee"))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var idEmployee = Sql.DbNullToInt(reader[0]);
                            var employee = db.Employees.Get(idEmployee);
                            if (employee != null)
                            {
                                employee.DateCreated = Sql.DbNullToDateTime(reader[1]);
                                employee.DateLastConnection = Sql.DbNullToDateTime(reader[2]);
                                db.Employees.Upsert(employee);
                                countEmp490++;
                            }
                        }

                        ReportOperation(countEmp490, $"Assignation des dates de création et dernière connexion à {countEmp490} employés");
                        goto case 999;
                    }

                case 489:
                    // Employé date de création et dernière modification
                    SetRequiredVersionUpdate(version, "Employé date de création et dernière modification");
                    goto case 999;

                case 488:
                    // Nop;
                    Nop();
                    goto case 999;

                case 487:
                    // Nop;
                    Nop();
                    goto case 999;

                case 486:
                    // text configuration pour les filtres par catégorie
                    ReportOperation(FileManipulation.OperationInFiles(FileManipulation.Replace("Par Catégorie", "<t>ByCategory</t>"), GetListingPages()), "text configuration pour les filtres par catégorie");
                    ReportOperation(FileManipulation.OperationInFiles(FileManipulation.Replace("By Category", "<t>ByCategory</t>"), GetListingPages()), "text configuration pour les filtres par catégorie");
                    goto case 999;

                // The subscription email is turned off only when it is enabled and MailChimp is
                // also enabled in settings; otherwise the step is a NOP. Both paths advance
                // Version.
                case 485:
                    var commMailChimp = Communication.Select(CommunicationType.WhenMailChimpSubscribe);
                    if (commMailChimp.Enable == true)
                    {
                        // Désactive le courriel pour l'inscription à l'infolettre
                        if (new MailChimpSetting(settings).IsMailChimpEnabled)
                        {
                            commMailChimp.Enable = false;
                            commMailChimp.Save();
                            UserMessage.AddMessage(MsgCategory.Success, "Désactivation du courriel pour l'inscription à l'infolettre");
                            goto case 999;
                        }
                    }

                    Nop();
                    goto case 999;

                case 484:
                    // Assigner la permission pour le Manager_Administration à tous les employés qui avaient la permission Manager_Information
                    // #33551
                    AssignPermissionToAllEmployee(Permission.Manager_Administration, Permission.Manager_Information);
                    goto case 999;

                // Scans reservations in status Rupture. Each one whose messages or notes gained a
                // tag is saved with a note naming the patch, and the number saved is reported.
                case 483:
                    // Correction des notifications de réservations non effacées

                    var countResa483 = 0;
                    foreach (var reservation in InternetOrder.FindByStatus(InternetOrderStatus.Rupture))
                    {
                        var hasChanged = reservation.EnsureAllMessagesOrNotesHaveTag();
                        if (hasChanged)
                        {
                            reservation.Save("Messages or notes tags assigned (Patch 483)");
                            countResa483++;
                        }
                    }

                    ReportOperation(countResa483, "Notes ou messages sur réservation qui n'étaient possible d'effacer,");
                    goto case 999;

                // Replaces cart.IsLogged with session.IsLogged in the condition of the product
                // page's notify section.
                case 482:
                    // Site des fleurs pour être informé quand publié
                    ReportOperation(FileManipulation.OperationInFiles(FileManipulation.Replace(@"v-if=""!cart.IsLogged && !productData.Notify", @"v-if=""!session.IsLogged && !productData.Notify", null), GetProductPages()), "page de produit: section courriel pour être informé");
                    goto case 999;

                // The French bundle differs from the English one only by the fr-ca moment locale,
                // which is why separate single-language lists are used. Each regex replaces the
                // existing bootstrap script tag, then the older standalone moment, Vue and notify
                // tags are removed. None of these results are reported.
                case 481:
                    // Script des CDN sur des serveurs publics #33500. Nouvel version (bootstrap, moment, nouislider)

                    var bootstrapJsReplacement481 = @"<script src=""https://cdn.jsdelivr.net/combine/npm/jquery@3.5,npm/popper.js@1.14.4,gh/twbs/bootstrap@4.3.1/dist/js/bootstrap.min.js,npm/moment@2.24,npm/moment@2.29.1/locale/fr-ca.js,npm/nouislider@8.5.1/distribute/nouislider.min.js,npm/vue@2.6""></script>";
                    FileManipulation.OperationInFiles(FileManipulation.ReplaceRegEx("<script src=\"[^\"]*bootstrap.min.js[^\"]*\"></script>", bootstrapJsReplacement481), GetMasterPagesFr());
                    var bootstrapJsReplacementEn481 = @"<script src=""https://cdn.jsdelivr.net/combine/npm/jquery@3.5,npm/popper.js@1.14.4,gh/twbs/bootstrap@4.3.1/dist/js/bootstrap.min.js,npm/moment@2.24,npm/nouislider@8.5.1/distribute/nouislider.min.js,npm/vue@2.6""></script>";
                    FileManipulation.OperationInFiles(FileManipulation.ReplaceRegEx("<script src=\"[^\"]*bootstrap.min.js[^\"]*\"></script>", bootstrapJsReplacementEn481), GetMasterPagesEn());
                    FileManipulation.OperationInFiles(FileManipulation.Remove(@"<script src=""https://www.oblelor.com/cdn/moment-fr.min.js""></script>"), GetMasterPagesFr());
                    FileManipulation.OperationInFiles(FileManipulation.Remove(@"<script src=""/js/vue.js""></script>"), GetMasterPages());
                    FileManipulation.OperationInFiles(FileManipulation.Remove(@"<script src=""https://cdn.jsdelivr.net/npm/vue/dist/vue.min.js""></script>"), GetMasterPages());
                    FileManipulation.OperationInFiles(FileManipulation.Remove(@"<script src=""https://www.oblelor.com/cdn/notify.min.js""></script>"), GetPaymentPages());

                    goto case 999;

                // Makes three separate replacements, each reported under the same message, so the
                // messages cannot show which one succeeded.
                case 480:
                    // Remplace by isInWishList: #33700

                    // DataRequiresAmount to IsAmountRequired #33799
                    ReportOperation(FileManipulation.OperationInFiles(FileManipulation.Replace(@"id=""divAmount"" runat=""server"" visible=""False"" clientidmode=""Static""", @"id=""divAmount"" v-if=""productData.IsRequiredAmount"""), GetProductPages()), "montant requis pour carte cadeau");
                    ReportOperation(FileManipulation.OperationInFiles(FileManipulation.Replace(@"v-if=""!IsInWishList""", @"v-if=""!isInWishList(productData)"""), GetProductPages()), "montant requis pour carte cadeau");
                    ReportOperation(FileManipulation.OperationInFiles(FileManipulation.Replace(@"v-if=""IsInWishList""", @"v-if=""isInWishList(productData)"""), GetProductPages()), "montant requis pour carte cadeau");
                    goto case 999;

                case 479:
                    // Prendre les commandes site web #33559. Enable manager admin for report perm.
                    AssignPermissionToAllEmployee(Permission.Manager_WebSite, Permission.Manager_Admin);
                    goto case 999;

                // Calls Credit.RecalculateAll without any condition and reports nothing.
                case 478:
                    // Calculer les balances crédits pour les nouveaux comptes si pas fait.
                    Credit.RecalculateAll();
                    goto case 999;

                case 477:
                    ReportOperation(FileManipulation.OperationInFiles(FileManipulation.Replace("matrix && matrix.length > 1 && matrixProductsMatchingFilter.length > 0", "matrixProductsMatchingFilter && matrixProductsMatchingFilter.length > 0"), GetProductPages()), "Remplacement des conditions du tableau matricielle");
                    goto case 999;

                // Each removal reports either a deletion or NOP.
                case 476:
                    // Effacer les fichiers AjaxMergeCustomer.ashx, AjaxProductNotSold.ashx, AjaxServerStatus.ashx, DuplicateCustomer.aspx, NewsletterSending.aspx
                    DeleteRelativePath("/admin/AjaxMergeCustomer.ashx");
                    DeleteRelativePath("/admin/AjaxProductNotSold.ashx");
                    DeleteRelativePath("/admin/AjaxServerStatus.ashx");
                    DeleteRelativePath("/admin/DuplicateCustomer.aspx");
                    DeleteRelativePath("/admin/NewsletterSending.aspx");

                    goto case 999;

                // Moves a favicon.ico that really holds PNG data into the favicon module. The file
                // is read as ASCII only to test its start: ASCII decoding turns the first byte of
                // the PNG signature, which is not ASCII, into '?', so PNG data begins with "?PNG".
                // The bitmap is then loaded from the same file and passed to SetFavicon, and the
                // static favicon link is removed from the master pages. Any other case shows a
                // warning, and the step is recorded as applied either way.
                case 475:
                    // Corriger le favicon (ico -> png) #33067
                    var woks475 = false;
                    var fileFavicon = HttpContext.Current.Server.MapPath("/favicon.ico");
                    if (File.Exists(fileFavicon))
                    {
                        var module = new FaviconModule(db);
                        var content = File.ReadAllText(fileFavicon, Encoding.ASCII);
                        if (content.StartsWith("?PNG")) // is a picture in png
                        {
                            using (var bitmap = new System.Drawing.Bitmap(fileFavicon))
                            {
                                module.SetFavicon(bitmap);
                                FileManipulation.OperationInFiles(FileManipulation.Remove(@"<link rel=""shortcut icon"" href=""/favicon.ico"" />"), GetMasterPages());
                                UserMessage.AddMessage(MsgCategory.Success, "Conversion du favicon");
                                woks475 = true;
                            }

                        }
                    }

                    if (!woks475)
                    {
                        UserMessage.AddMessage(MsgCategory.Warning, "Favicon NON converti");
                        goto case 999;
                    }
                    goto case 999;

                // Removes a last name repeated at the end of the first name, only for last names
                // longer than two characters. Repeats are stripped one at a time: FirstName "Ann
                // Xyz Xyz" with LastName "Xyz" (length 3) becomes "Ann Xyz", then "Ann". Each
                // changed customer is saved once.
                case 474:
                    // Correction des noms d'utilisateurs
                    var count = 0;
                    foreach (var customer in db.Customers.Find())
                    {
                        var lengthLastName = customer.LastName?.Length ?? 0;
                        if (lengthLastName > 2 && customer.FirstName != null)
                        {
                            var changed = false;
                            // The loop always ends because each pass removes lengthLastName
                            // characters. A first name equal to the last name ends as an empty
                            // string, which no longer ends with the last name.
                            while (customer.FirstName.EndsWith(customer.LastName))
                            {
                                // Enlever le nom de famille dupliqué
                                customer.FirstName = customer.FirstName.Substring(0, customer.FirstName.Length - lengthLastName).Trim();
                                changed = true;
                            }

                            if (changed)
                            {
                                customer.Save();
                                count++;
                            }
                        }
                    }

                    ReportOperation(count, "Client avec nom de famille dupliqué.");
                    goto case 999;

                // Step 472 turned the opening tag into <price>; this step turns that opening tag
                // back into a div and leaves the closing tag as it is.
                case 473:
                    // #32996 Liste cadeau mauvais format dans le résumé du panier
                    ReportFileOperation(FileManipulation.Replace("<price id=\"cart-recent-item-price", "<div id=\"cart-recent-item-price"), GetMasterPages(), "problématique d'affichage du panier de liste cadeau (site anglais)");
                    goto case 999;

                case 472:
                    // #32996 Liste cadeau mauvais format dans le résumé du panier
                    ReportFileOperation(FileManipulation.Replace(@"<div id=""cart-recent-item-price"">{{ wishList.LastProductAddedPrice }}</div>", @"<price id=""cart-recent-item-price"">{{wishList.LastProductAddedPrice}}</div>"), GetMasterPages(), "Liste cadeau: format du prix");
                    goto case 999;


                // Steps 468 to 471 follow one pattern. One language's text is replaced and
                // reported, the other language's text is replaced silently, and both become the
                // same translation tag in both language files.
                case 471:
                    // Page de produit texte 'En ligne seulement' configurable
                    ReportFileOperation(FileManipulation.Replace(@"En Ligne seulement", @"<t>PromotionOnlineOnly</t>:"), GetProductPages(), "Page de produit texte 'En ligne seulement' configurable");
                    FileManipulation.OperationInFiles(FileManipulation.Replace(@"Online only", @"<t>PromotionOnlineOnly</t>:"), GetProductPages());
                    goto case 999;

                case 470:
                    // Page de produit texte 'En magasin seulement' configurable #32956
                    ReportFileOperation(FileManipulation.Replace(@"En magasin seulement", @"<t>PromotionInStoreOnly</t>:"), GetProductPages(), "Page de produit texte 'En magasin seulement' configurable");
                    FileManipulation.OperationInFiles(FileManipulation.Replace(@"In store only", @"<t>PromotionInStoreOnly</t>:"), GetProductPages());
                    goto case 999;

                case 469:
                    // Page de produit texte 'montant' configurable #32945
                    ReportFileOperation(FileManipulation.Replace(@"Amount:", @"<t>Amount</t>:"), GetProductPages(), "Page de produit texte 'montant' configurable");
                    FileManipulation.OperationInFiles(FileManipulation.Replace(@"Montant:", @"<t>Amount</t>:"), GetProductPages());
                    goto case 999;

                case 468:
                    // Page de produit texte 'inclus' configurable #32940
                    ReportFileOperation(FileManipulation.Replace(@"<h3>Included:</h3>", @"<h3><t>Included</t>:</h3>"), GetProductPages(), "Page de produit texte 'inclus' configurable");
                    FileManipulation.OperationInFiles(FileManipulation.Replace(@"<h3>Inclus:</h3>", @"<h3><t>Included</t>:</h3>"), GetProductPages());
                    goto case 999;

                // Renames the column through sp_rename. It is always reported as a success,
                // because ReportOperation receives a constant true.
                case 467:
                    Sql.ExectSql(@"EXECUTE sp_rename N'dbo.CashierCounts.OtherPaymentsReconcile', N'IsOtherPaymentsReconcile', 'COLUMN' ");
                    ReportOperation(true, "Décompte de caisse: Renommer la colonne IsOtherPaymentsReconcile");
                    goto case 999;

                // Adding a NOT NULL column with a named default makes SQL Server fill every
                // existing row with 1.
                case 466:
                    Sql.ExectSql($"ALTER TABLE dbo.CashierCounts ADD IsCashReconcile bit NOT NULL CONSTRAINT DF_CashierCounts_CashReconcile DEFAULT 1");
                    ReportOperation(true, "Décompte de caisse, argent / carte seulement");
                    goto case 999;

                case 465:
                    // Utilisé le texte court pour identifier les rabais au lieu du pourcentage
                    ReportFileOperation(FileManipulation.Replace(@"v-if=""p.PriceDiscount"" class=""PRebate""", @"v-if=""p.PromoShort"" class=""PRebate"""), GetListingPages(), "Affichage du texte de promotion courte pour les rabais de groupe.");
                    goto case 999;

                // Only records VersionRequired for this step.
                case 464:
                    // Version requise, update pour priorité dans les rabais
                    SetRequiredVersionUpdate(version, "Priorité des promotions promotion");
                    goto case 999;

                // The number of customer rows deleted drives the report.
                case 463:
                    // Suppression des contacts invalides (ça peut causer des erreurs sur les fonctions point de ventes)
                    ReportOperation(Sql.ExectSql("delete from customer where data is null"), "effacement de compte client invalid");
                    goto case 999;

                // The guard keeps the div from being inserted twice.
                case 462:
                    // Message pour produit qui ne peux pas être shippé
                    ReportFileOperation(FileManipulation.InsertBefore(
                        "<ul><%= Availability",
                        @"<div v-if=""productData.CannotBeShipped""><t>CannotBeShipped</t></div>",
                        str => !str.Contains(@"<div v-if=""productData.CannotBeShipped""><t>CannotBeShipped</t></div>")), GetProductPages(), "Ajout d'une note si le produit ne peux pas être expédié par la poste");
                    goto case 999;


                // For an unknown number, the method warns and returns before case 999. Version
                // stays the same, and the button keeps offering that number.
                default:
                    UserMessage.AddMessage(MsgCategory.Warning, $"Path #{version} not defined");
                    return;

                // Shared exit for every implemented step: stores version as the new Version.
                case 999:
                    SetVersionTo(version);
                    return;
            }
        }

        /// <summary>
        /// Reports a boolean outcome. The patch number in the text is read from CurrentVersion at
        /// call time, which inside InstallPatch is the value before case 999 stores the new
        /// version.
        /// </summary>
        private static void ReportOperation(bool success, string operation)
        {
            if (success)
            {
                UserMessage.AddMessage(MsgCategory.Success, "Opération réussi!", $"{operation} (Patch #{CurrentVersion})");
            }
            else
            {
                UserMessage.AddMessage(MsgCategory.Oblelor, "NOP", $"{operation}");
            }
        }

        /// <summary>
        /// Count overload: 0 becomes NOP, and any other value is shown as the number of
        /// adjustments.
        /// </summary>
        private static void ReportOperation(int iCount, string operation)
        {
            if (iCount == 0)
            {
                UserMessage.AddMessage(MsgCategory.Oblelor, "NOP", $"{operation}");
            }
            else
            {
                UserMessage.AddMessage(MsgCategory.Success, $"Ajustement: {iCount}", $"{operation} (Patch #{CurrentVersion})");
            }
        }


        /// <summary>
        /// Writes the step number to the VersionRequired setting and shows the reason given.
        /// </summary>
        private static void SetRequiredVersionUpdate(int version, string reason)
        {
            Settings.Current.Update("VersionRequired", version.ToString());
            UserMessage.AddMessage(MsgCategory.Oblelor, "Version de Oblelor requise: " + version, reason);
        }

        /// <summary>
        /// Broadcasts a delete of the Settings object with id 0 through the current communication
        /// server.
        /// </summary>
        private static void ForceUpdateFullDatabase()
        {
            CommunicationServer.Current.BroadcastDelete(new StandardObject(ObjectType.Settings, 0));
        }

        /// <summary>
        /// Deletes a setting row by key and reports a deletion only when exactly one row went away;
        /// any other count, including 0, is reported as NOP. Single quotes in the key are doubled
        /// so it stays inside the SQL string literal, e.g. O'Key becomes 'O''Key'.
        /// </summary>
        private static void DeleteSettings(string key, string title = null)
        {
            if (Sql.ExectSql($"delete from settings where [key] = '{key?.Replace("'", "''")}'") == 1)
                UserMessage.AddMessage(MsgCategory.Oblelor, $"Effacé configuration: {key}", title);
            else
                UserMessage.AddMessage(MsgCategory.Oblelor, $"NOP", $"Configuration à effacer non existante: {key}");
        }

        /// <summary>
        /// Builds the JSON file path for a patch number inside the directory returned for "patch"
        /// or "patcharchive". Example: 12 gives that path followed by "patch12.json". Because the
        /// two are joined directly, the returned directory path must end with a separator.
        /// </summary>
        public static string GetPatchString(int patchNumber, bool archive = false)
        {
            var path = Util.GetFullPathAndCreateDirectory(archive ? "patcharchive" : "patch");
            return path + $"patch{patchNumber}.json";
        }

        #endregion

        #region Events

        protected void Page_Load(object sender, EventArgs e)
        {
            // Si la table settings n'avait pas été modifier en premier lors de la création du site en 2013 CurrentVersion vaut 0
            // ont s'assure ici que la version est à jour.
            if (CurrentVersion == 0)
            {
                SetVersionTo(LatestVersion);
            }

            if (!IsPostBack)
            {
                // On a first GET, ?moveto=N stores N as Version without running any step. This
                // lets an administrator skip steps, or go back to rerun them. A parsed result of 0
                // is ignored.
                var moveToVersion = Util.StrToInt(Request.QueryString["moveto"]);
                if (moveToVersion != 0)
                {
                    // Sets the version directly, bypassing InstallPatch, so no schema or file
                    // change comes with the jump.
                    SetVersionTo(moveToVersion);
                }
            }
        }

        #endregion

        /// <summary>
        /// Enlever une colonne
        /// </summary>
        /// <param name="table"></param>
        /// <param name="column"></param>
        public static void DropColumn(string table, string column)
        {
            // Drops only the column. SQL Server refuses if a default constraint is still bound to
            // it; DropColumnAndConstraint handles that case.
            Sql.ExectSql($"ALTER TABLE " + table + " DROP COLUMN " + column);
        }


        public static void DropConstraint(string table, string column)
        {
            // Finds the name of the default constraint on the given column by joining sys.tables,
            // sys.default_constraints and sys.columns. Quotes are doubled only in this lookup.
            var constraintName = Sql.DbNullToString(Sql.ExectScalar(@"SELECT  dc.Name
FROM sys.tables t
INNER JOIN sys.default_constraints dc ON t.object_id = dc.parent_object_id
INNER JOIN sys.columns c ON dc.parent_object_id = c.object_id AND c.column_id = dc.parent_column_id
where t.name = '" + table?.Replace("'", "''") + "' and c.name = '" + column?.Replace("'", "''") + @"'
ORDER BY t.Name"));
            // With no default constraint the lookup gives nothing, and no statement is executed.
            if (!string.IsNullOrWhiteSpace(constraintName))
            {
                Sql.ExectSql("ALTER TABLE " + table + " DROP CONSTRAINT " + constraintName);
            }
        }

        /// <summary>
        /// Enlève une colonne en même temps que la constaint associée.
        /// </summary>
        /// <param name="table">Table</param>
        /// <param name="column">Colonne</param>
        public static void DropColumnAndConstraint(string table, string column)
        {
            // Quotes are doubled so the names stay inside the string literals of the batch.
            table = table?.Replace("'", "''");
            column = column?.Replace("'", "''");
            // Runs as one batch. The default constraint is dropped first, because SQL Server will
            // not drop a column that still has one. The column is dropped only if syscolumns shows
            // it exists, so a second run does nothing.
            Sql.ExectSql($@"DECLARE @ConstraintName nvarchar(200)
SELECT @ConstraintName = Name FROM SYS.DEFAULT_CONSTRAINTS 
WHERE PARENT_OBJECT_ID = OBJECT_ID('{table}') AND 
PARENT_COLUMN_ID = (
SELECT column_id FROM sys.columns 
WHERE NAME = N'{column}' AND object_id = OBJECT_ID(N'{table}'))
IF @ConstraintName IS NOT NULL
EXEC('ALTER TABLE {table} DROP CONSTRAINT ' + @ConstraintName)
IF EXISTS (SELECT * FROM syscolumns WHERE id=object_id('{table}') AND name='{column}')
EXEC('ALTER TABLE {table} DROP COLUMN {column}')");
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // The button shows while steps remain. With Version 540 and LatestVersion 548 its
            // caption is "Install patch #541".
            cmdApplyUpdate.Visible = CurrentVersion < LatestVersion;

            if (cmdApplyUpdate.Visible)
            {
                cmdApplyUpdate.Text = $"Install patch #{CurrentVersion + 1}";
            }
        }

        protected void cmdApplyUpdate_Click(object sender, EventArgs e)
        {
            // This is always the step right after the stored Version; skipping a step needs the
            // moveto query parameter.
            int version = CurrentVersion + 1;

            try
            {
                InstallPatch(version);
            }
            catch (Exception er)
            {
                // The failure is logged and shown. Version is not advanced because case 999 was
                // never reached, so the button offers the same step again.
                ExceptionLog.Log("Failed to installed patch " + version, er);
                UserMessage.AddMessage(MsgCategory.Warning, er.Message, $"Failed to install patch #{version}");
            }
        }

        #region Helper

        /// <summary>
        /// Returns how many language copies were changed, from 0 to 2.
        /// </summary>
        private static int ReplaceTextInBothLanguage(string filename, string find, string replace, Func<string, bool> validation = null)
        {
            int found = 0;

            if (ReplaceText("fr", filename, find, replace, validation) == true)
                found++;

            if (ReplaceText("en", filename, find, replace, validation) == true)
                found++;

            return found;
        }

        private static bool ReplaceText(string lang, string file, string find, string replace, Func<string, bool> validation = null)
        {
            // Maps /lang/file, e.g. ("en", "Listing.aspx") gives /en/Listing.aspx.
            var filename = HttpContext.Current.Server.MapPath("/" + lang + "/" + file);
            return _ReplaceText(filename, find, replace, validation);
        }

        public static bool ReplaceText(string file, string find, string replace)
        {
            // Root-relative variant, with no validation.
            var filename = HttpContext.Current.Server.MapPath("/" + file);
            return _ReplaceText(filename, find, replace);
        }

        /// <summary>
        /// Returns false without writing when the file is missing, the validation rejects its text,
        /// or the find string is absent. Otherwise every occurrence is replaced and the file is
        /// written back with FileEncoding, the same encoding used to read it.
        /// </summary>
        public static bool _ReplaceText(string filename, string find, string replace, Func<string, bool> validation = null)
        {
            if (File.Exists(filename))
            {
                var text = File.ReadAllText(filename, FileEncoding);

                if (validation != null)
                {
                    if (validation(text) != true)
                        return false;
                }

                if (text.Contains(find))
                {
                    File.WriteAllText(filename, text.Replace(find, replace), FileEncoding);
                    return true;
                }
            }

            return false;
        }

        #endregion

        // Helper to set the database to a new version
        private static void SetVersionTo(int version)
        {
            // Writes the Version setting that CurrentVersion reads back.
            Settings.Current.Update("Version", version.ToString());
        }

        // Helper for nop, to increment the version patch
        private static void Nop()
        {
            // Only posts a NOP message and changes nothing.
            UserMessage.AddMessage(MsgCategory.Oblelor, "NOP");
        }

        // Helper pour rapporter une opération réussie
        private static void AddNotifyMessage(string msg)
        {
            UserMessage.AddMessage(MsgCategory.Success, msg);
        }

        private static void DeleteRelativePath(string filename)
        {
            // Maps a root-relative path such as "/bin/x.dll" to disk before deleting it.
            DeleteFile(HttpContext.Current.Server.MapPath(filename));
        }

        private static void DeleteFile(string filename)
        {
            // Deletes an existing file and reports its full path; a missing path reports NOP
            // instead of throwing.
            if (File.Exists(filename))
            {
                File.Delete(filename);
                UserMessage.AddMessage(MsgCategory.Success, "effacement de " + filename);
            }
            else
            {
                Nop();
            }
        }
    }
}
