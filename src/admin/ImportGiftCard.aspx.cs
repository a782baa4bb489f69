/*
 * Loads gift card balances from an uploaded text file as one gift transaction per line. Each line
 * holds an amount and a card number separated by a tab or semicolon. The number must match the
 * configured gift card pattern, and "amis" numbers are zero-padded first. Only positive amounts,
 * after an optional sign flip, are saved, with the previous day's date. Zero, negative and
 * rejected lines produce messages instead. The existing gift table can be wiped before the load.
 */
namespace WebSite.Admin
{
    using Oblelor;
    using Pos.Shared;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Web.UI.WebControls;    

    public partial class ImportGiftCard : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Pos.Shared.Permission.WebsiteManageAll);
        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {
            if (!FileUpload1.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Error, "No file found");
                return;
            }

            if (chkDelete.Checked)
            {
                // Runs before any line is read, so the wipe happens even if the file turns out to
                // contain no valid line.
                Sql.ExectSql("delete from gift");
            }
            TextReader reader = new StreamReader(FileUpload1.FileContent);
            int transactionCount = 0;
            decimal totalAmount = 0;
            var isGiftCardValidRegex = new Regex(DatabaseInterface.GiftCardPattern);
            Dictionary<int, int> customerWithRef = new Dictionary<int, int>();
            foreach (var customer in Db.Customers.Find())
            {
                if (customer.IdReferrer != 0)
                {
                    customerWithRef[customer.IdReferrer] = customer.Id;
                }
            }
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }

                if (line.Length == 0)
                {
                    continue;
                }
                // Both tab and semicolon split fields. Field 0 is the amount, field 1 the number,
                // and any further fields are ignored.
                string[] tab = line.Split("\t;".ToCharArray());
                if (tab.Length < 2)
                {
                    continue;
                }
                string number = tab[1];
                if (number.StartsWith("amis", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The characters after the prefix are left-padded to eight with zeros, so
                    // "amis123" becomes "amis00000123" before the pattern check.
                    number = "amis" + number.Substring(4).PadLeft(8, '0');
                }
                if (!isGiftCardValidRegex.IsMatch(number))
                {
                    UserMessage.AddMessage(MsgCategory.Warning, "Format du numéro de la carte rejeté: " + line);
                }
                else
                {
                    decimal amount = Util.StrToDecimal(tab[0]);
                    // With chkNegative checked, a file of negative amounts such as "-25" becomes
                    // 25 and is imported.
                    if (chkNegative.Checked) amount = - amount;
                    if (amount > 0)
                    {
                        var gt = new GiftTransaction();
                        // Every imported transaction is dated the day before the import, whatever
                        // the file contains.
                        gt.Date = DateTime.Today.AddDays(-1);
                        gt.Amount = amount;
                        // A blank number that passes the pattern gets a number from
                        // GiftCardInfo.GenerateNumber.
                        gt.Number = string.IsNullOrWhiteSpace(number) ? GiftCardInfo.GenerateNumber() : number;
                        gt.Save();
                        totalAmount += amount;
                        transactionCount++;
                        continue;
                    }
                    if (amount == 0)
                    {
                        UserMessage.AddMessage(MsgCategory.Info, "Carte cadeau #" + number + " " +  "a est vide", "Carte vide?");
                    }
                    else {
                        UserMessage.AddMessage(MsgCategory.Warning, string.Format("Carte cadeau #{0} a une valeur de {1}", number, amount), "Valeur négative?");
                    }
                }
            }

            // The summary counts only lines that were saved, and the total is the sum of their
            // amounts after any sign flip.
            UserMessage.AddMessage(MsgCategory.Information, string.Format("Import {0} gift cards for {1} total", transactionCount, totalAmount), "Gift cards");
        }
    }
}
