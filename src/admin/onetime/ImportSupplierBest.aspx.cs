/*
 * Imports suppliers from an uploaded tab-separated text export and stores them as supplier
 * categories. The click handler first loads the existing suppliers into a case-insensitive map
 * keyed by reference, then reads the upload line by line. Each supplier fills a fixed block of
 * lines: reference and French title first, then address, region with client number, one ignored
 * line, phone, fax, email and contact. Each block updates the matching existing supplier or
 * creates a new one, then saves it, and the total saved is reported to the user.
 */
using System;
using System.Collections.Generic;

using Pos.Shared;

using LumenWorks.Framework.IO.Csv;
using System.IO;

namespace WebSite.Admin.onetime
{
    public partial class ImportSupplierBest : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {

            // Keys compare without case under the current culture, so a file reference "ab12"
            // matches an existing "AB12".
            Dictionary<string, Category> suppliers = new Dictionary<string, Category>(StringComparer.CurrentCultureIgnoreCase);
            foreach (Category existingSupplier in Db.Categories.FindByType(CategoryType.Supplier))
            {
                // A supplier with no Ref is keyed by its Title instead; a later supplier with the
                // same key replaces the earlier one in the map.
                suppliers[existingSupplier.Ref ?? existingSupplier.Title] = existingSupplier;
            }

            // Encoding.Default is the fallback only: with detection on, a byte-order mark switches
            // to UTF-8 or UTF-16; without one the file is read in the machine's usual encoding.
            StreamReader sr = new StreamReader(FileUpload1.FileContent, System.Text.Encoding.Default, true);

            int count = 0;
            int lineNumber = 0;
            while (true)
            {
                string line = sr.ReadLine();
                lineNumber++;

                // The counter rises before the null check, so the first four reads are always
                // dropped as preamble; on a shorter file the fifth read returns null and ends the
                // loop.
                if (lineNumber <= 4)
                {
                    continue;
                }

                if (line == null)
                {
                    break;
                }

                // A line starting with a tab has an empty first column, so it cannot begin a
                // supplier block.
                if (line.StartsWith("\t"))
                {
                    continue;
                }


                string[] arr = line.Split("\t".ToCharArray());
                // A block start needs at least a reference and a title column.
                if (arr.Length < 2)
                {
                    continue;
                }

                string ref1 = arr[0];

                if (ref1 == "No Fournisseur")
                {
                    //it's a header, not an actual supplier
                    continue;
                }

                Category supplier;
                // An unknown reference creates a new supplier, while a known one is overwritten
                // field by field, so re-importing the same file updates rather than duplicates.
                if (!suppliers.TryGetValue(ref1, out supplier))
                {
                    supplier = new Category();
                    supplier.Type = CategoryType.Supplier;
                    supplier.Ref = ref1;
                }

                string title = arr[1];
                supplier.TitleFr = title;

                // The following reads expect the whole block to be present, since each result is
                // split without a null check.
                line = sr.ReadLine();
                arr = line.Split("\t".ToCharArray());
                // Blank values are skipped here and below, so an empty field in the file leaves
                // the stored value unchanged.
                if (arr.Length >= 2)
                {
                    string address = arr[1];
                    if (!string.IsNullOrWhiteSpace(address))
                    {
                        supplier.Address1 = address;
                    }
                }

                line = sr.ReadLine();
                arr = line.Split("\t".ToCharArray());
                if (arr.Length >= 2)
                {
                    string region = arr[1];
                    if (!string.IsNullOrWhiteSpace(region))
                    {
                        supplier.Province = region;
                    }
                }

                // arr still holds the region line, so the client number is its third column.
                if (arr.Length >= 3)
                {
                    //?: may or may not exist?
                    string clientNumber = arr[2];
                    const string PREFIX = "No Client:";
                    int index = clientNumber.IndexOf(PREFIX);
                    if (index != -1)
                    {
                        string suffix = clientNumber.Substring(index + PREFIX.Length);
                        if (!string.IsNullOrWhiteSpace(suffix))
                        {
                            // For "No Client: 42" the suffix " 42" is not blank, so the whole text
                            // is added to Notes on a new line; Trim drops the leading newline when
                            // Notes was empty.
                            supplier.Notes = (supplier.Notes + Environment.NewLine + clientNumber).Trim();
                        }
                    }
                }

                line = sr.ReadLine();
                // The line after the region line is read and discarded; the phone line follows it.
                line = sr.ReadLine();
                arr = line.Split("\t".ToCharArray());
                if (arr.Length >= 2)
                {
                    const string PREFIX = "Téléphone:";
                    string s = arr[1];
                    int index = s.IndexOf(PREFIX);
                    if (index != -1)
                    {
                        // For "Téléphone:  1234 " the text after the label is trimmed to "1234";
                        // the fax, email and contact lines use the same pattern.
                        string value = s.Substring(index + PREFIX.Length).Trim();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            supplier.Phone = value;
                        }
                    }
                }

                line = sr.ReadLine();
                arr = line.Split("\t".ToCharArray());
                if (arr.Length >= 2)
                {
                    const string PREFIX = "Télécopieur:";
                    string s = arr[1];
                    int index = s.IndexOf(PREFIX);
                    if (index != -1)
                    {
                        string value = s.Substring(index + PREFIX.Length).Trim();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            supplier.Fax = value;
                        }
                    }
                }

                line = sr.ReadLine();
                arr = line.Split("\t".ToCharArray());
                if (arr.Length >= 2)
                {
                    const string PREFIX = "E-Mail:";
                    string s = arr[1];
                    int index = s.IndexOf(PREFIX);
                    if (index != -1)
                    {
                        string value = s.Substring(index + PREFIX.Length).Trim();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            supplier.Email = value;
                        }
                    }
                }

                line = sr.ReadLine();
                arr = line.Split("\t".ToCharArray());
                if (arr.Length >= 2)
                {
                    const string PREFIX = "Contact:";
                    string s = arr[1];
                    int index = s.IndexOf(PREFIX);
                    if (index != -1)
                    {
                        string value = s.Substring(index + PREFIX.Length).Trim();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            supplier.Name = value;
                        }
                    }
                }

                // Each block is saved separately, and the count includes updated suppliers as well
                // as new ones.
                supplier.Save();
                count++;
            }
            UserMessage.AddMessage(MsgCategory.INFO, string.Format("Importé {0} fournisseurs", count));
        }
    }
}
