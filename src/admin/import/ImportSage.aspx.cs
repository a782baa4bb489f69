/*
 * Imports customers and inventory items into the database from two CSV exports. Each file's first
 * line must contain a section word ("Customers" or "Inventory"), and its second line is a header
 * that is read and dropped. Each handler first loads the existing records into a case-insensitive
 * dictionary. It then reads the data rows by column position, skips rows whose key is already
 * present, and saves the rest. Save errors are reported per row without stopping the loop, and a
 * final UserMessage gives the count of records saved.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using Oblelor.Database;
using LumenWorks.Framework.IO.Csv;
using Pos.Shared;
using WebSite.Admin;
using WebSite;
using StringComparer = System.StringComparer;

namespace WebSite.Admin.import
{
    public partial class ImportSage : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Creates customers from a "Customers" CSV export, skipping those whose name-and-company
        /// key already exists; existing customers are never updated.
        /// </summary>
        protected void cmdImportClient_Click(object sender, EventArgs e)
        {
            if (!FileUploadClient.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Erreur, "Pas de fichier");
                return;
            }

            // Keys are customer names with their company (Customer.NameAndCompany) compared
            // case-insensitively under the current culture, so "Dupont" and "DUPONT" count as one
            // existing customer.
            Dictionary<string, Customer> existing = new Dictionary<string, Customer>(StringComparer.CurrentCultureIgnoreCase);
            // Every stored customer is loaded up front, so each row is checked against memory and
            // not with a query.
            foreach(Customer c in Db.Customers.Find())
            {
                string name = Customer.NameAndCompany(c.Company, c.Name);
                // Customers whose combined name is blank are left out of the lookup. With the
                // indexer, a later duplicate key replaces an earlier one without throwing.
                if (!string.IsNullOrWhiteSpace(name))
                {
                    existing[name] = c;
                }
            }

            // Encoding.Default with BOM detection reads the file in the system code page unless a
            // byte-order mark names another encoding.
            using (StreamReader sr = new StreamReader(FileUploadClient.FileContent, System.Text.Encoding.Default, true))
            {
                // ReadLine returns null for an empty upload, which is rejected along with any
                // first line lacking the section word.
                string raw = sr.ReadLine();
                if (raw == null || !raw.Contains("Customers"))
                {
                    UserMessage.AddMessage(MsgCategory.Erreur, "Le fichier ne semble pas avoir la bonne entête, il doit avoir le mots 'Customers'");
                    return;
                }

                // The header line is consumed here so that the CsvReader, created with hasHeaders
                // false, starts on the first data row.
                string header = sr.ReadLine();

                int imported = 0;
                using (CsvReader reader = new CachedCsvReader(sr, false))
                {
                    while (reader.ReadNextRecord())
                    {
                        // Customer,"Contact 1" ,"Add. 1 rue" ,"Add. 2 rue" ,"Add. 1 ville" ,"Add. 1 province" ,"Add. 1 pays" ,"Code postal" ,"Tél. 1" ,"Tél. 2" ,"Tél. 3" ,"Courriel" ,"Site web" ,"# Compte clients"
                        string companyName = reader[0];
                        // Column 0 is the company and column 1 the contact, following the column
                        // list above.
                        string contactName = reader[1];

                        // The lookup key comes from Customer.NameAndCompany, as the dictionary's
                        // keys above.
                        string key = Customer.NameAndCompany(companyName, contactName);
                        Customer c;
                        // A matching row is skipped entirely, so its address, phones and email are
                        // not applied to the stored customer.
                        if (existing.TryGetValue(key, out c))
                        {
                            continue;
                        }

                        c = new Customer();
                        c.Company = companyName;
                        c.Name = contactName;

                        Address billingAddress = new Address();
                        billingAddress.Street1 = reader[2];
                        billingAddress.Street2 = reader[3];
                        billingAddress.Locality = reader[4];
                        billingAddress.Region = reader[5];
                        billingAddress.Country = reader[6];
                        billingAddress.PostalCode = reader[7];

                        // Columns 2 to 7 fill a billing address in the order street 1, street 2,
                        // city, province, country, postal code.
                        c.SetBillingAddress(billingAddress);

                        // "Tél. 1" becomes the cell number and "Tél. 2" the main phone, each
                        // passed through Util.PhoneNumberFormatting.
                        c.Cell = Util.PhoneNumberFormatting(reader[8]);
                        c.Phone = Util.PhoneNumberFormatting(reader[9]);
                        // The third phone fills whichever of Cell or Phone is still empty, Cell
                        // first, and is otherwise appended to Notes. For example, with Tél. 1
                        // empty and Tél. 2 and Tél. 3 both set, Tél. 3 becomes the cell number.
                        string addPhone = Util.PhoneNumberFormatting(reader[10]);
                        if (!string.IsNullOrWhiteSpace(addPhone))
                        {
                            if (string.IsNullOrWhiteSpace(c.Cell))
                            {
                                c.Cell = addPhone;
                            }
                            else if (string.IsNullOrWhiteSpace(c.Phone))
                            {
                                c.Phone = addPhone;
                            }
                            else
                            {
                                c.Notes = (c.Notes + " " + addPhone).Trim();
                                // When a phone has been moved into Notes, NoteDoNotPopupOnBilling
                                // is also set.
                                c.NoteDoNotPopupOnBilling = true;
                            }
                        }
                        c.Email = reader[11];
                        c.WebSite = reader[12];
                        try
                        {
                            c.Save();
                            // Only a save that returns without an exception is counted.
                            imported++;
                        }
                        catch (SqlException ex)
                        {
                            // A SqlException whose message names the IX_Email index is shown as a
                            // warning about a duplicate email. Any other SQL error is shown as an
                            // error, and the loop goes on to the next row.
                            if (ex.Message.Contains("IX_Email"))
                            {
                                UserMessage.AddMessage(MsgCategory.Attention, "Duplicate pour courriel " + c.Email, c.Name);
                            }
                            else
                            {
                                UserMessage.AddMessage(MsgCategory.Erreur, ex.Message);
                            }
                        }
                    }
                }

                // The summary counts only the customers saved in this run, not the rows that were
                // skipped as existing.
                if (imported == 0)
                {
                    UserMessage.AddMessage(MsgCategory.Message, "Aucun client importés");
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Succes, string.Format("Importation de {0} clients", imported));
                }
            }


        }

        /// <summary>
        /// Creates products from an "Inventory" CSV export. Rows are keyed on column 0 as the
        /// product code, and codes already in the database are skipped.
        /// </summary>
        protected void cmdImportInventory_Click(object sender, EventArgs e)
        {
            if (!FileUploadInventory.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Erreur, "Pas de fichier");
                return;
            }

            // Product codes are compared case-insensitively under the current culture; blank codes
            // are not indexed.
            Dictionary<string, Product> existing = new Dictionary<string, Product>(StringComparer.CurrentCultureIgnoreCase);
            foreach(Product p in Product.FindAll())
            {
                string code = p.Code;
                if (!string.IsNullOrWhiteSpace(code))
                {
                    existing[code] = p;
                }
            }


            using (StreamReader sr = new StreamReader(FileUploadInventory.FileContent, System.Text.Encoding.Default, true))
            {
                string raw = sr.ReadLine();
                if (raw == null || !raw.Contains("Inventory"))
                {
                    UserMessage.AddMessage(MsgCategory.Erreur, "Le fichier ne semble pas avoir la bonne entête, il doit avoir le mots 'Inventory'");
                    return;
                }

                string header = sr.ReadLine();

                int imported = 0;
                using (CsvReader reader = new CachedCsvReader(sr, false))
                {
                    // A malformed CSV line is skipped and the reader moves on to the next line,
                    // instead of throwing and ending the import.
                    reader.DefaultParseErrorAction = LumenWorks.Framework.IO.Csv.ParseErrorAction.AdvanceToNextLine;

                    // # ,Description 2,Catégori 1,Catégori 2,Prix
                    // Vente,Inv description 2,,,0.7,Supplémentaires,,EA,N/A,"=D2/1.14975",230.41,"259,61","1,02$","0,68$",Soupe,,0.00063337086866212
                    while (reader.ReadNextRecord())
                    {

                        string code = reader[0];
                        Product product;
                        // Existing products are left untouched; only unknown codes are created.
                        if (existing.TryGetValue(code, out product))
                        {
                            continue;
                        }

                        product = new Product(true);
                        product.Code = code;
                        product.TitleEn = reader[1];
                        // The price comes from column 4 and is converted by Util.StrToDecimal.
                        product.Price = Util.StrToDecimal(reader[4]);
                        // Column 10 holds the French title. When it equals the English one, the
                        // English title is cleared so the text is stored only once.
                        product.TitleFr = reader[10];
                        if (product.TitleFr == product.TitleEn)
                        {
                            product.TitleEn = null;
                        }
                        try
                        {
                            product.Save(null, null);
                            imported++;
                        }
                        catch (Exception ex)
                        {
                            UserMessage.AddMessage(MsgCategory.Erreur, ex.Message);
                        }
                    }
                }

                if (imported == 0)
                {
                    UserMessage.AddMessage(MsgCategory.Message, "Aucun produit importé");
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Succes, string.Format("Importation de {0} produits", imported));
                }
            }
        }
    }
}
