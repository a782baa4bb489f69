/*
 * Imports customers from an uploaded CSV export in which the customer rows follow a line whose
 * first column is "Nom". Each row is matched to an existing customer by e-mail, then by name, or
 * else becomes a new customer. Its address, phone, e-mail and source are then written and the
 * customer is saved.
 */
using System;
using System.IO;
using System.Linq;
using LumenWorks.Framework.IO.Csv;
using Pos.Shared;


namespace WebSite.Admin.import
{
    public partial class ImportClientMultiLigne : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {
            if (!FileUpload1.HasFile)
            {
                UserMessage.AddMessage(MsgCategory.Warning, "Pas de fichier...");
                return;
            }
            // The upload is decoded as Windows-1252. The CsvReader treats the first record as a
            // header, so that line never reaches the loop.
            using (TextReader dr = new StreamReader(FileUpload1.FileContent, System.Text.Encoding.GetEncoding(1252)))
            using (var reader = new CsvReader(dr, true))
            {
                // Stays false until a row whose first column is exactly "Nom" is seen, so every
                // row up to and including that one is skipped.
                bool start = false;
                while (reader.ReadNextRecord())
                {
                    string customerName = reader[0];
                    if (!start)
                    {
                        if (customerName == "Nom")
                        {
                            start = true;
                        }
                        continue;
                    }
                    // Rows labelled "Adresse d'expédition" and rows with a blank name hold no
                    // customer and are passed over.
                    if (customerName == "Adresse d'expédition" || string.IsNullOrWhiteSpace(customerName))
                    {
                        continue;
                    }
                    string nom = customerName;
                    Address address = new Address();
                    address.Street1 = reader[1];
                    address.Street2 = reader[2];
                    address.Locality = reader[3];
                    address.Region = reader[4];
                    address.PostalCode = reader[5];
                    string phone = reader[6];
                    string email = reader[8];
                    string source = reader[10];
                    Customer customer = null;
                    // Lookup order is e-mail first (only when present), then the first customer
                    // with this name, then a new record, so a known e-mail wins over a differing
                    // name.
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        customer = Db.Customers.GetByEmail(email);
                    }
                    if (customer == null)
                    {
                        customer = Db.Customers.FindByName(nom).FirstOrDefault();
                    }
                    if (customer == null)
                    {
                        customer = new Customer();
                    }
                    // Name, billing address and source are always overwritten, while phone and
                    // e-mail replace stored values only when the row has them.
                    customer.Name = Util.LowerCaseName(nom);
                    customer.SetBillingAddress(address);
                    if (!string.IsNullOrWhiteSpace(phone))
                    {
                        customer.Phone = phone;
                    }
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        customer.Email = email;
                    }
                    customer.Source = source;
                    customer.Save();
                }
            }
        }
    }
}
