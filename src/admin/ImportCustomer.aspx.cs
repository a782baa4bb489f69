/*
 * Imports customers from an uploaded delimited text file in two steps, linked by session state.
 * Upload saves the file to a temp path, stores that path in session, and fills up to twelve column
 * rows with the header, the first data value and a property drop-down pre-selected from a table of
 * known header aliases. Import reopens the file with the same encoding and delimiter, maps each
 * chosen property to its column, finds an existing customer for each row by e-mail and then by
 * phone or creates one, copies the mapped fields and saves. Restart deletes the temp file and
 * clears the session entry, which Page_PreRender uses to choose the visible step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using LumenWorks.Framework.IO.Csv;
using Pos.Shared;
using System.Text;
using System.Threading;
using Oblelor;
using Oblelor.Admin.Import;

namespace WebSite.Admin
{
    public class ImportCustomer : AdminPage
    {
        /// <summary>
        /// Session key that holds the temp file path between upload and import; when it is present,
        /// the page switches to step 2.
        /// </summary>
        private const string ImportFile = "ImportCustomer";
        protected System.Web.UI.HtmlControls.HtmlGenericControl step1;
        protected System.Web.UI.WebControls.FileUpload file;
        protected System.Web.UI.WebControls.CheckBox chkCharset1052;
        protected System.Web.UI.WebControls.TextBox txtDelimiter;
        protected System.Web.UI.WebControls.Button cmdUpload;

        /// <summary>
        /// Checked means Encoding.Default and unchecked means UTF-8. Upload and import both read
        /// the file through this property, so the box must keep the same state between the two
        /// steps or the text is decoded differently.
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                if (!chkCharset1052.Checked)
                {
                    return Encoding.UTF8;
                }
                return Encoding.Default;
            }
        }

        /// <summary>
        /// Maps header text found in source files to a customer property name. Several aliases
        /// share one target, and the distinct targets also become the drop-down choices. Keys are
        /// compared ignoring case under the current culture.
        /// </summary>
        readonly Dictionary<string, string> _fieldMapping =
            new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Fills the alias table on every Page_Load, because each request gets a new page object
        /// and an empty table. Dictionary.Add throws on a key already present, and keys that differ
        /// only by case count as the same, so each new alias must be unique in that sense.
        /// </summary>
        private void MappingField()
        {
            _fieldMapping.Add("Email", "Email");
            _fieldMapping.Add("Courriel", "Email");
            _fieldMapping.Add("customers_email_address", "Email"); // OSC
            _fieldMapping.Add("Email Address", "Email");
            _fieldMapping.Add("LastName", "LastName");
            _fieldMapping.Add("Nom", "LastName");
            _fieldMapping.Add("entry_lastname", "LastName"); // OSC
            _fieldMapping.Add("last name", "LastName");
            _fieldMapping.Add("FirstName", "FirstName");
            _fieldMapping.Add("Prenom", "FirstName");
            _fieldMapping.Add("entry_firstname", "FirstName"); // OSC
            _fieldMapping.Add("first name", "FirstName");
            _fieldMapping.Add("Name", "Name");
            _fieldMapping.Add("nom complet", "Name");
            _fieldMapping.Add("Nom du client", "Name");
            _fieldMapping.Add("Nom du client 1", "Name");
            _fieldMapping.Add("Phone", "Phone");
            _fieldMapping.Add("Telephone", "Phone");
            _fieldMapping.Add("tel", "Phone");
            _fieldMapping.Add("customers_telephone", "Phone"); // OSC
            _fieldMapping.Add("Phone (Home)", "Phone");
            _fieldMapping.Add("Cell", "Cell");
            _fieldMapping.Add("Cellulaire", "Phone");
            _fieldMapping.Add("Address1", "Address1");
            _fieldMapping.Add("Adresse", "Address1");
            _fieldMapping.Add("entry_street_address", "Address1"); // OSC
            _fieldMapping.Add("add1", "Address1");
            _fieldMapping.Add("Address 1", "Address1");
            _fieldMapping.Add("Address2", "Address2");
            _fieldMapping.Add("Address 2", "Address2");
            _fieldMapping.Add("entry_suburb", "Address2"); // OSC
            _fieldMapping.Add("App", "Address2");
            _fieldMapping.Add("City", "City");
            _fieldMapping.Add("Ville", "City");
            _fieldMapping.Add("entry_city", "City"); // OSC
            _fieldMapping.Add("city priv code postal", "City");
            _fieldMapping.Add("Province", "Province");
            _fieldMapping.Add("state", "Province");
            _fieldMapping.Add("entry_state", "Province"); // OSC
            _fieldMapping.Add("PostalCode", "PostalCode");
            _fieldMapping.Add("Code Postal", "PostalCode");
            _fieldMapping.Add("code postale", "PostalCode");
            _fieldMapping.Add("entry_postcode", "PostalCode"); // OSC
            _fieldMapping.Add("CodePostal", "PostalCode");
            _fieldMapping.Add("CodePost", "PostalCode");
            _fieldMapping.Add("Points", "Points");
            _fieldMapping.Add("point", "Points");
            _fieldMapping.Add("pts", "Points");
            _fieldMapping.Add("Country", "Country");
            _fieldMapping.Add("Pays", "Country");
            _fieldMapping.Add("entry_country_id", "Country"); // OSC
            _fieldMapping.Add("PaysISO", "Country");
            _fieldMapping.Add("DateCreated", "DateCreated");
            _fieldMapping.Add("Date", "DateCreated");
            _fieldMapping.Add("date created", "DateCreated");
            _fieldMapping.Add("Date Ouverture", "DateCreated");
            _fieldMapping.Add("Date d'Ouverture", "DateCreated");
            _fieldMapping.Add("Date de creation", "DateCreated");
            _fieldMapping.Add("Password", "Password");
            _fieldMapping.Add("customers_password", "Password"); // OSC
            _fieldMapping.Add("Notes", "Notes");
            _fieldMapping.Add("Comments", "Notes");
            _fieldMapping.Add("Commentaires", "Notes");
            _fieldMapping.Add("Nom du client 2", "Notes");
            _fieldMapping.Add("BirthDay", "BirthDay");
            _fieldMapping.Add("Anniv.", "BirthDay");
            _fieldMapping.Add("Groups", "Groups");
            _fieldMapping.Add("Group", "Groups");
            _fieldMapping.Add("Groupe", "Groups");
            _fieldMapping.Add("Company", "Company");
            _fieldMapping.Add("Entreprise", "Company");
            _fieldMapping.Add("Compagnie", "Company");
            _fieldMapping.Add("Credit", "Credit");
            _fieldMapping.Add("Note de crédit", "Credit");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.CustomerManagementEdit);

            MappingField();
            // Group choices are added only on the first request; on postbacks the list keeps its
            // items through view state. The value 0 ("aucun") stands for no group to assign.
            if (!IsPostBack)
            {
                lstGroup.Items.Add(new ListItem("aucun", "0"));
                foreach (var c in Db.Groups.Find().ToList())
                {
                    lstGroup.Items.Add(new ListItem(c.Name, c.Id.ToString()));
                }
            }
        }

        /// <summary>
        /// Runs after the click handlers, so an upload or restart in this same request already
        /// shows the matching step.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            var hasFile = Session[ImportFile] != null;
            step2.Visible = hasFile;
            step1.Visible = !hasFile;
        }

        protected System.Web.UI.HtmlControls.HtmlGenericControl step2;
        protected System.Web.UI.WebControls.Button cmdRestart;
        protected System.Web.UI.WebControls.TextBox txtField1;
        protected System.Web.UI.WebControls.TextBox txtHeader1;
        protected System.Web.UI.WebControls.DropDownList lstField1;
        protected System.Web.UI.WebControls.TextBox txtField2;
        protected System.Web.UI.WebControls.TextBox txtHeader2;
        protected System.Web.UI.WebControls.DropDownList lstField2;
        protected System.Web.UI.WebControls.TextBox txtField3;
        protected System.Web.UI.WebControls.TextBox txtHeader3;
        protected System.Web.UI.WebControls.DropDownList lstField3;
        protected System.Web.UI.WebControls.TextBox txtField4;
        protected System.Web.UI.WebControls.TextBox txtHeader4;
        protected System.Web.UI.WebControls.DropDownList lstField4;
        protected System.Web.UI.WebControls.TextBox txtField5;
        protected System.Web.UI.WebControls.TextBox txtHeader5;
        protected System.Web.UI.WebControls.DropDownList lstField5;
        protected System.Web.UI.WebControls.TextBox txtField6;
        protected System.Web.UI.WebControls.TextBox txtHeader6;
        protected System.Web.UI.WebControls.DropDownList lstField6;
        protected System.Web.UI.WebControls.TextBox txtField7;
        protected System.Web.UI.WebControls.TextBox txtHeader7;
        protected System.Web.UI.WebControls.DropDownList lstField7;
        protected System.Web.UI.WebControls.TextBox txtField8;
        protected System.Web.UI.WebControls.TextBox txtHeader8;
        protected System.Web.UI.WebControls.DropDownList lstField8;
        protected System.Web.UI.WebControls.TextBox txtField9;
        protected System.Web.UI.WebControls.TextBox txtHeader9;
        protected System.Web.UI.WebControls.DropDownList lstField9;
        protected System.Web.UI.WebControls.TextBox txtField10;
        protected System.Web.UI.WebControls.TextBox txtHeader10;
        protected System.Web.UI.WebControls.DropDownList lstField10;
        protected System.Web.UI.WebControls.TextBox txtField11;
        protected System.Web.UI.WebControls.TextBox txtHeader11;
        protected System.Web.UI.WebControls.DropDownList lstField11;
        protected System.Web.UI.WebControls.TextBox txtField12;
        protected System.Web.UI.WebControls.TextBox txtHeader12;
        protected System.Web.UI.WebControls.DropDownList lstField12;
        protected System.Web.UI.WebControls.DropDownList lstGroup;
        protected System.Web.UI.WebControls.CheckBox chkUpdateIfExisting;
        protected System.Web.UI.WebControls.CheckBox chkPointsAdd;
        protected System.Web.UI.WebControls.TextBox txtPointConversionFactor;
        protected System.Web.UI.WebControls.Button cmdImport;
        /// <summary>
        /// Uses the first character typed in the delimiter box and falls back to tab when the box
        /// is empty; typing ";;" still gives ';'.
        /// </summary>
        public char Delimiter
        {
            get
            {
                char delimiter = '\t';
                if (txtDelimiter.Text.Length > 0)
                {
                    delimiter = txtDelimiter.Text[0];
                }
                return delimiter;
            }
        }

        /// <summary>
        /// Saves the upload to a new temp file and shows a preview of its first record. The CSV
        /// reader is told the file has headers, so the preview values come from the line after the
        /// header line.
        /// </summary>
        protected void cmdUpload_Click(object sender, EventArgs e)
        {
            var tmpFile = Path.GetTempFileName();
            file.SaveAs(tmpFile);

            // Disposing the reader at the end of the handler releases the file, but the temp file
            // itself stays on disk for the import step.
            using var csv = new CsvReader(new StreamReader(tmpFile, Encoding), true, Delimiter);
            // The path goes into session before the first record is checked, so the page moves to
            // step 2 even when no record could be read.
            Session[ImportFile] = tmpFile;
            if (!csv.ReadNextRecord())
            {
                UserMessage.AddMessage(MsgCategory.Error, "Impossible de lire le fichier");
                return;
            }
            var headers = csv.GetFieldHeaders();
            // Only the first twelve columns have preview controls, and any column beyond the
            // switch cases is ignored. A column whose header and first value are both blank leaves
            // its controls unbound.
            for (int field = 0; field < csv.FieldCount; field++)
            {
                var content = csv[field];
                // A record can hold more fields than there are headers, so each extra column gets
                // an empty header.
                var header = field < headers.Length ? headers[field] : string.Empty;
                if (string.IsNullOrWhiteSpace(content) && string.IsNullOrWhiteSpace(header))
                {
                    continue;
                }
                switch (field)
                {
                    case 0:
                        txtField1.Text = content;
                        txtHeader1.Text = header;
                        BindPropertyList(lstField1, header);
                        break;
                    case 1:
                        txtField2.Text = content;
                        txtHeader2.Text = header;
                        BindPropertyList(lstField2, header);
                        break;
                    case 2:
                        txtField3.Text = content;
                        txtHeader3.Text = header;
                        BindPropertyList(lstField3, header);
                        break;
                    case 3:
                        txtField4.Text = content;
                        txtHeader4.Text = header;
                        BindPropertyList(lstField4, header);
                        break;
                    case 4:
                        txtField5.Text = content;
                        txtHeader5.Text = header;
                        BindPropertyList(lstField5, header);
                        break;
                    case 5:
                        txtField6.Text = content;
                        txtHeader6.Text = header;
                        BindPropertyList(lstField6, header);
                        break;
                    case 6:
                        txtField7.Text = content;
                        txtHeader7.Text = header;
                        BindPropertyList(lstField7, header);
                        break;
                    case 7:
                        txtField8.Text = content;
                        txtHeader8.Text = header;
                        BindPropertyList(lstField8, header);
                        break;
                    case 8:
                        txtField9.Text = content;
                        txtHeader9.Text = header;
                        BindPropertyList(lstField9, header);
                        break;
                    case 9:
                        txtField10.Text = content;
                        txtHeader10.Text = header;
                        BindPropertyList(lstField10, header);
                        break;
                    case 10:
                        txtField11.Text = content;
                        txtHeader11.Text = header;
                        BindPropertyList(lstField11, header);
                        break;
                    case 11:
                        txtField12.Text = content;
                        txtHeader12.Text = header;
                        BindPropertyList(lstField12, header);
                        break;
                }
            }
        }

        /// <summary>
        /// Refills one drop-down with a blank choice plus every distinct target property sorted by
        /// name, then pre-selects the property whose alias matches the header. The header is
        /// accent-stripped before the lookup: "Prénom" becomes "Prenom", which maps to "FirstName",
        /// so that item is selected. With no match, property stays null and no item is marked.
        /// </summary>
        void BindPropertyList(ListControl lst, string header)
        {
            // Header
            lst.Items.Clear();
            lst.Items.Add(string.Empty);
            lst.Items.AddRange(_fieldMapping.Values.Distinct().OrderBy(a => a).Select(p => new ListItem(p)).ToArray());
            var headerStripped = Util.StripAccent(header, '\0');
            string property;
            _fieldMapping.TryGetValue(headerStripped, out property);
            foreach (ListItem item in lst.Items)
            {
                // Stops at the first matching item, so only one item ends up selected.
                if (property != null && property.Equals(Util.StripAccent(item.Value, '\0'), StringComparison.CurrentCultureIgnoreCase))
                {
                    item.Selected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes the temp file and drops the session entry, which sends Page_PreRender back to
        /// step 1.
        /// </summary>
        protected void cmdRestart_Click(object sender, EventArgs e)
        {
            if (Session[ImportFile] is string path)
            {
                File.Delete(path);
            }
            Session[ImportFile] = null;
        }

        /// <summary>
        /// Runs the import from the file saved at upload. It needs that session path, and the same
        /// encoding and delimiter choices, to read the columns the way the preview showed them.
        /// </summary>
        protected void cmdImport_Click(object sender, EventArgs e)
        {
            using var csv = new CsvReader(new StreamReader(Session[ImportFile] as string, Encoding), true, Delimiter);

            // Each index comes from the drop-downs chosen in step 2. A value of -1 means the
            // property is unmapped, and the customer's existing value for it is left alone.
            var cEmail = GetColumnIndexFor("Email");
            var cPhone = GetColumnIndexFor("Phone");
            var cCell = GetColumnIndexFor("Cell");
            var cFirstname = GetColumnIndexFor("FirstName");
            var cLastname = GetColumnIndexFor("LastName");
            var cName = GetColumnIndexFor("Name");
            var cAddress1 = GetColumnIndexFor("Address1");
            var cAddress2 = GetColumnIndexFor("Address2");
            var cCity = GetColumnIndexFor("City");
            var cProvince = GetColumnIndexFor("Province");
            var cCountry = GetColumnIndexFor("Country");
            var cPostalCode = GetColumnIndexFor("PostalCode");
            var cPoints = GetColumnIndexFor("Points");
            var cPassword = GetColumnIndexFor("Password");
            var cDateCreated = GetColumnIndexFor("DateCreated");
            var cNotes = GetColumnIndexFor("Notes");
            var cBirthDay = GetColumnIndexFor("BirthDay");
            var cCompany = GetColumnIndexFor("Company");
            var cCredit = GetColumnIndexFor("Credit");
            var cGroup = GetColumnIndexFor("Groups");
            int nbNew = 0;
            int nbOld = 0;
            // A value of 0 comes from the "aucun" choice and means no fixed group is added.
            var groupId = Util.StrToInt(lstGroup.SelectedValue);
            // The lookup is built over Db.Customers, and each saved customer is added to it at the
            // end of the loop, so the rows that follow are checked against it too.
            var customerLookup = new CustomerLookup(Db.Customers);
            // Every points value is multiplied by this factor, so a factor of 0 turns each
            // imported points value into 0.
            var pointConversionFactor = Pos.Shared.Util.StrToDouble(txtPointConversionFactor.Text, 0.0);
            while (csv.ReadNextRecord())
            {
                string strEmail = null;
                try
                {
                    strEmail = (cEmail != -1 ? csv[cEmail] : null);
                    string strPhone = null;
                    if (cPhone != -1)
                    {
                        strPhone = csv[cPhone];
                    }
                    // Rows with neither an e-mail nor a phone are skipped without being counted.
                    if (!string.IsNullOrWhiteSpace(strEmail) || !string.IsNullOrWhiteSpace(strPhone))
                    {
                        // The e-mail is matched first. The phone is tried only when no customer
                        // has that e-mail and the row has a phone. A match counts as existing, and
                        // unless updating is checked the row stops there.
                        var customer = customerLookup.GetByEmail(strEmail);
                        bool isNewCustomer = customer == null;
                        if (customer != null)
                        {
                            nbOld++;
                            if (!chkUpdateIfExisting.Checked)
                            {
                                continue;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(strPhone))
                        {
                            customer = customerLookup.GetByPhone(strPhone);
                            if (customer != null)
                            {
                                nbOld++;
                                if (!chkUpdateIfExisting.Checked)
                                {
                                    continue;
                                }
                            }
                        }
                        // The row is counted as new here, before the later name and e-mail check
                        // that can still skip the save.
                        if (customer == null)
                        {
                            nbNew++;
                            customer = new Customer();
                        }

                        // Only a non-blank e-mail replaces the stored one, whereas the name and
                        // address columns below overwrite even when their cell is blank.
                        if (!string.IsNullOrWhiteSpace(strEmail))
                        {
                            customer.Email = strEmail;
                        }
                        // The group picked on the page is added once, and the group set is created
                        // first if the customer has none.
                        if (groupId != 0)
                        {
                            customer.IdGroups = customer.IdGroups ?? new HashSet<int>();
                            if (!customer.IdGroups.Contains(groupId))
                            {
                                customer.IdGroups.Add(groupId);
                            }
                        }
                        if (cLastname != -1)
                        {
                            customer.LastName = Util.LowerCaseName(csv[cLastname], false);
                        }
                        if (cFirstname != -1)
                        {
                            customer.FirstName = Util.LowerCaseName(csv[cFirstname], false);
                        }
                        if (cName != -1)
                        {
                            customer.Name = Util.LowerCaseName(csv[cName], false);
                        }
                        // A number the customer already holds as phone or cell is not stored
                        // again; otherwise it replaces Phone after formatting. The cell column
                        // follows the same rule for Cell.
                        if (cPhone != -1 && !customer.HasPhoneOrCell(strPhone))
                        {
                            customer.Phone = Util.PhoneNumberFormatting(strPhone);
                        }
                        if (cCell != -1)
                        {
                            var strCell = csv[cCell];
                            if (!customer.HasPhoneOrCell(strCell))
                            {
                                customer.Cell = Util.PhoneNumberFormatting(strCell);
                            }
                        }
                        if (cAddress1 != -1)
                        {
                            customer.Address1 = Util.LowerCaseName(csv[cAddress1], false);
                        }
                        if (cAddress2 != -1)
                        {
                            customer.Address2 = Util.LowerCaseName(csv[cAddress2], false);
                        }
                        // Runs after the Address1 column, so a city cell with separators can
                        // overwrite Address1 with the address parsed from it, along with City,
                        // Province and postal code.
                        if (cCity != -1)
                        {
                            SetCityOrAddress(customer, csv[cCity]);                           
                        }
                        if (cProvince != -1)
                        {
                            customer.Province = Util.LowerCaseName(csv[cProvince], false);
                        }
                        if (cCountry != -1)
                        {
                            // Country and postal code are copied exactly as they appear in the
                            // file, without case changes.
                            customer.Country = csv[cCountry];
                        }
                        if (cPostalCode != -1)
                        {
                            customer.PostalCode = csv[cPostalCode];
                        }
                        if (cPoints != -1)
                        {
                            // The value is multiplied by the factor and rounded up: "12.3" with
                            // factor 1.5 gives 18.45, stored as 19. With points-add checked, the
                            // result is added to the existing balance instead of replacing it.
                            var points = (int)Math.Ceiling(Util.StrToDouble(csv[cPoints], 0) * pointConversionFactor);
                            if (!chkPointsAdd.Checked)
                            {
                                customer.Points = points;
                            }
                            else
                            {
                                customer.Points = customer.Points + points;
                            }
                        }
                        if (cPassword != -1)
                        {
                            customer.Password = csv[cPassword];
                        }
                        if (cDateCreated != -1)
                        {
                            var str = csv[cDateCreated];
                            // Tries the current culture's general date parsing first, then the
                            // exact form of a two-digit day, abbreviated month name and four-digit
                            // year joined by hyphens. When both fail, dt stays DateTime.MinValue
                            // and the stored date is left unchanged.
                            if (!DateTime.TryParse(str, out DateTime dt))
                            {
                                DateTime.TryParseExact(csv[cDateCreated], "dd-MMM-yyyy", System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt);
                            }
                            if (dt != DateTime.MinValue)
                            {
                                customer.DateCreated = dt;
                            }
                        }
                        if (cNotes != -1)
                        {
                            // Only non-blank notes are written, and writing one also sets
                            // NoteDoNotPopupOnBilling.
                            var strNotes = csv[cNotes];
                            if (!string.IsNullOrWhiteSpace(strNotes))
                            {
                                customer.Notes = strNotes;
                                customer.NoteDoNotPopupOnBilling = true;
                            }
                        }
                        if (cBirthDay != -1)
                        {
                            // The cell is read only when Settings.Current.DisableBirthdayDay is
                            // set, and then as a bare month number: "7" stores the first day of
                            // month 7 in year 1900. Values that do not give a positive number are
                            // ignored, and a number above 12 makes the DateTime constructor throw,
                            // which the row's catch reports.
                            var strBirthday = csv[cBirthDay];
                            if (!string.IsNullOrWhiteSpace(strBirthday) && Settings.Current.DisableBirthdayDay)
                            {
                                int month = Util.StrToInt(strBirthday);
                                if (month > 0)
                                {
                                    customer.BirthDay = new DateTime(1900, month, 1);
                                }
                            }
                        }
                        if (cCompany != -1)
                        {
                            var strCompany = csv[cCompany];
                            if (!string.IsNullOrWhiteSpace(strCompany))
                            {
                                customer.Company = strCompany.Trim();
                            }
                        }
                        // A customer with neither a Name nor an e-mail is not saved, even if the
                        // first or last name was filled, and the credit and group columns below
                        // are then not processed.
                        if (string.IsNullOrWhiteSpace(customer.Name) && string.IsNullOrWhiteSpace(customer.Email))
                        {
                            // Pas nécessaire de sauver si nom vide/email pas définit.
                            continue;
                        }
                        // Compares the target balance from the file with the customer's current
                        // balance and saves a Credit for the difference: a current 20 and a target
                        // 50 give a credit of 30. A new customer is saved first so the credit gets
                        // a real customer id.
                        if (cCredit != -1)
                        {
                            var targetBalance = Util.StrToDecimal(csv[cCredit], true);
                            customer.Credit = Credit.GetBalanceOfCustomer(customer.Id);
                            if (customer.Credit != targetBalance)
                            {
                                var c = new Credit();
                                c.Amount = (targetBalance - customer.Credit);
                                if (customer.Id == 0)
                                {
                                    customer.Save();
                                }
                                c.IdCustomer = customer.Id;
                                c.Save();
                                customer.Credit = targetBalance;
                            }
                        }
                        if (cGroup != -1)
                        {
                            var strGroup = csv[cGroup];
                            if (!string.IsNullOrWhiteSpace(strGroup))
                            {
                                // Group names from the file are looked up by name and created when
                                // missing, so each new name creates one group the first time it
                                // appears.
                                Group group = Db.Groups.GetByName(strGroup);
                                if (group == null)
                                {
                                    group = new Group();
                                    group.Db = Db;
                                    group.Name = strGroup;
                                    group.Save();
                                }
                                // When the customer has no group set yet, the set starts with id 1
                                // before the file's group is added; the HashSet ignores an id that
                                // is already present.
                                customer.IdGroups = customer.IdGroups ?? new HashSet<int> { 1 };
                                customer.IdGroups.Add(group.Id);
                            }
                        }
                        // Set on every saved row, new or existing, from the site default, and it
                        // replaces whatever value the customer had.
                        customer.Newsletter = Settings.Current.NewsletterSubscribeByDefault;
                        customer.Save();
                        // Registers the saved customer with the lookup that the following rows
                        // use.
                        customerLookup.AddCustomer(customer);
                    }
                }
                catch (Exception ex)
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Failed to import " + strEmail, ex.Message);
                }
            }
            // nbOld counts every matched customer, whether or not it was updated.
            UserMessage.AddMessage(MsgCategory.Success, string.Format("Importer {0} nouveaux clients. {1} déjà existant", nbNew, nbOld));
        }

        private static string NormalizedIdentifier(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }
            var i = raw.LastIndexOf(' ');
            if (i == -1)
            {
                return raw;
            }
            return raw.Substring(i + 1);
        }

        /// <summary>
        /// Parses a city cell that may hold a whole address, in one of three forms. If it contains
        /// ';', the text is split on ';', ',', '(' and ')' and blank pieces are dropped. If it
        /// contains ", ", it is read as city, two-letter province and postal code. Otherwise the
        /// whole cell is the city. Address1, City and Province then go through LowerCaseName,
        /// including values set earlier from other columns; PostalCode does not.
        /// </summary>
        private static void SetCityOrAddress(Customer c, string cityOrAddress)
        {
            if (cityOrAddress != null)
            {
                if (cityOrAddress.Contains(";"))
                {
                    var separators = ";,()".ToCharArray();
                    if (cityOrAddress.IndexOfAny(separators) != -1)
                    {
                        // Piece counts: 1 sets City; 2 sets Address1 and City; 3 adds PostalCode;
                        // 4 adds Province and then PostalCode. So "A;B;C;D" gives Address1 A, City
                        // B, Province C and PostalCode D.
                        var parts = cityOrAddress.Split(separators).Where(a => !string.IsNullOrWhiteSpace(a)).ToArray();
                        if (parts.Length > 0)
                        {
                            if (parts.Length == 1)
                            {
                                c.City = parts[0];
                            }
                            else
                            {
                                c.Address1 = parts[0].Trim();
                                c.City = parts[1].Trim();
                            }
                        }
                        if (parts.Length > 2)
                        {
                            if (parts.Count() == 3)
                            {
                                c.PostalCode = parts[2].Trim();
                            }
                            else if (parts.Count() == 4)
                            {
                                c.Province = parts[2].Trim();
                                c.PostalCode = parts[3].Trim();
                            }
                            else
                            {
                                // With five or more pieces, the last three become City, Province
                                // and PostalCode, and everything before them is rejoined with
                                // commas into Address1, so "A;B;C;D;E" gives Address1 "A,B".
                                c.Address1 = string.Join(",", parts.Take(parts.Length - 3));
                                c.City = parts[parts.Length - 3].Trim();
                                c.Province = parts[parts.Length - 2].Trim();
                                c.PostalCode = parts[parts.Length - 1].Trim();
                            }
                        }
                    }
                    else
                    {
                        c.City = cityOrAddress;
                    }
                }
                else if (cityOrAddress.Contains(", "))
                {
                    var comaIndex = cityOrAddress.IndexOf(", ");
                    c.City = cityOrAddress.Substring(0, comaIndex);
                    // Province is the two characters after ", ", and PostalCode is the trimmed
                    // rest starting three characters past that: "Town, AB XYZ" gives City Town,
                    // Province AB and PostalCode XYZ. Shorter text leaves those fields as they
                    // were.
                    if (cityOrAddress.Length >= comaIndex + 4)
                    {
                        c.Province = cityOrAddress.Substring(comaIndex + 2, 2);
                    }
                    if (cityOrAddress.Length > comaIndex + 5)
                    {
                        c.PostalCode = cityOrAddress.Substring(comaIndex + 5).Trim();
                    }
                }
                else
                {
                    c.City = cityOrAddress;
                }
                c.Address1 = Util.LowerCaseName(c.Address1, false);
                c.City = Util.LowerCaseName(c.City, false);
                c.Province = Util.LowerCaseName(c.Province, false);
            }
        }

        /// <summary>
        /// Returns the position of the first drop-down, in column order, whose selected value
        /// exactly equals the property name. If two columns are mapped to the same property the
        /// earlier one wins, and -1 means no column is mapped to it.
        /// </summary>
        private int GetColumnIndexFor(string property)
        {
            if (lstField1.SelectedValue == property)
            {
                return 0;
            }
            if (lstField2.SelectedValue == property)
            {
                return 1;
            }
            if (lstField3.SelectedValue == property)
            {
                return 2;
            }
            if (lstField4.SelectedValue == property)
            {
                return 3;
            }
            if (lstField5.SelectedValue == property)
            {
                return 4;
            }
            if (lstField6.SelectedValue == property)
            {
                return 5;
            }
            if (lstField7.SelectedValue == property)
            {
                return 6;
            }
            if (lstField8.SelectedValue == property)
            {
                return 7;
            }
            if (lstField9.SelectedValue == property)
            {
                return 8;
            }
            if (lstField10.SelectedValue == property)
            {
                return 9;
            }
            if (lstField11.SelectedValue == property)
            {
                return 10;
            }
            if (lstField12.SelectedValue == property)
            {
                return 11;
            }
            return -1;
        }
    }
}
