/*
 * Imports credit balances from an uploaded delimited file into customer accounts. The upload is
 * saved to a temp file, and every customer is indexed by digits-only phone, digits-only cell and
 * referrer id. Each record is matched by the digits of its first column, and an unmatched record
 * creates a new customer with a warning. When the file's amount differs from the stored credit, a
 * Credit entry for the difference is saved and the customer's credit is set to the file's amount.
 * A success message then reports how many entries were made and their sum.
 */
using Oblelor.Database;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WebSite.Admin.onetime
{
    public partial class ImportCreditNotes : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Pos.Shared.Permission.OneTimeImportation);
        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {
            var tmp = Path.GetTempFileName();
            FileUpload1.SaveAs(tmp);

            var customers = new Dictionary<string, Pos.Shared.Customer>();

            foreach (var c in Db.Customers.Find())
            {
                // Keys can collide: a later customer overwrites an earlier one with the same
                // phone, cell or referrer id, so the last one enumerated wins.
                if (!string.IsNullOrWhiteSpace(c.Phone)) customers[Pos.Shared.Util.NumberOnly(c.Phone)] = c;
                if (!string.IsNullOrWhiteSpace(c.Cell)) customers[Pos.Shared.Util.NumberOnly(c.Cell)] = c;
                if (c.IdReferrer != 0)
                    customers[c.IdReferrer.ToString()] = c;

            }

            var sep = char.Parse("\t");
            // The separator is a tab unless the separator box has text, and then only its first
            // character is used.
            if (!string.IsNullOrWhiteSpace(txtSeparator.Text)) sep = txtSeparator.Text.First();

            // The true flag makes the reader treat the first line as headers, so that line is
            // never imported.
            var csv = new CsvReader(new StreamReader(tmp, Encoding.Default), true, sep);

            decimal amount = 0;

            int readCount = 0;
            while (csv.ReadNextRecord())
            {
                var curr = Pos.Shared.Util.StrToDecimal(csv[2], true);
                // Zero amounts are skipped before any lookup, so they neither create customers nor
                // add to the count.
                if (curr == 0)
                    continue;

                var phone = Pos.Shared.Util.NumberOnly(csv[0]);
                var name = csv[1];
                if (!customers.TryGetValue(phone, out var customer))
                {
                    UserMessage.AddMessage(MsgCategory.Warning, name + " " + phone, "Client non trouvé");
                    customer = new Pos.Shared.Customer();
                    customer.Phone = phone;
                    customer.Name = name;
                    customer.Save();
                }

                // Example: a stored credit of 20 and a file amount of 50 save a Credit of 30, add
                // 30 to the total and set the credit to 50. Equal amounts save nothing.
                if (customer.Credit != curr)
                {
                    new Pos.Shared.Credit
                    {
                        IdCustomer = customer.Id,
                        Amount = curr - customer.Credit
                    }.Save();
                    readCount++;
                    amount += curr - customer.Credit;

                    customer.Credit = curr;
                    customer.Save();
                }
            }

            UserMessage.AddMessage(MsgCategory.Success, string.Format("{0} notes de crédit importer pour un total de {1:c}", readCount, amount));
        }
    }
}
