/*
 * Imports categories of a chosen type from an uploaded delimited text file in two postbacks. The
 * upload step saves the file to a temp path kept in session, reads the header row and the first
 * data row, and proposes a target property for each of up to 17 columns from a table of known
 * header aliases. The import step reads the column choices back from the dropdowns and matches
 * each row to an existing category by a normalized Ref or Title. It then creates or updates that
 * category, resolving parents by title. The session entry decides which step is shown, and
 * restarting deletes the temp file.
 */
namespace WebSite.Admin
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Pos.Shared;
    using LumenWorks.Framework.IO.Csv;
    using System.Web.UI.WebControls;

    public partial class ImportCategory : AdminPage
    {
        private const string ImportFile = "ImportFile";

        /// <summary>
        /// Per-request counters for the summary message; they are only incremented inside
        /// cmdImport_Click.
        /// </summary>
        int _iCreated;
        int _iExisting;
        /// <summary>
        /// Column indexes resolved from the dropdowns at the start of cmdImport_Click; -1 means the
        /// property is not mapped to any column.
        /// </summary>
        private int iRef;
        private int iTitle;
        int iParent;
        int iAddress1;
        int iAddress2;
        int iCity;
        int iProvince;
        int iCountry;
        int iPostalCode;
        int iPhone;
        int iCell;
        int iFax;
        int iEmail;
        int iWebSite;
        int iAccounting;
        int iName;
        int iNotes;
        const string ParentCat = "ParentCat";

        /// <summary>
        /// Maps header aliases (several of them French) to canonical property names, ignoring case.
        /// Its distinct values become the dropdown choices. It is rebuilt on each request by
        /// Page_Load, so Add would throw on a duplicate alias key.
        /// </summary>
        private readonly Dictionary<string, string> _fieldMapping = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);        

        public Encoding Encoding

        {

            // Every call returns the Windows-1252 code page, which is used to read both the
            // uploaded preview and the import file.
            get { return System.Text.Encoding.GetEncoding("Windows-1252"); }

        }

        /// <summary>
        /// Values here must match the property strings that cmdImport_Click passes to
        /// GetColumnIndexFor, or a mapped column is never found.
        /// </summary>
        private void MappingField()
        {
            _fieldMapping.Add("Title", "Title");
            _fieldMapping.Add("Nom", "Title");
            _fieldMapping.Add("titre", "Title");
            _fieldMapping.Add("Nom Entreprise", "Title");
            _fieldMapping.Add("SUPPL NAME", "Title");
            _fieldMapping.Add("Fournisseur", "Title");
            _fieldMapping.Add("NomCompagnie", "Title");
            _fieldMapping.Add("Nom Compagnie", "Title");
            _fieldMapping.Add("NOMCOMPAGN", "Title");
            _fieldMapping.Add(ParentCat, ParentCat);
            _fieldMapping.Add("Address1", "Address1");
            _fieldMapping.Add("Adress", "Address1");
            _fieldMapping.Add("Address", "Address1");
            _fieldMapping.Add("Adresse", "Address1");
            _fieldMapping.Add("Addr 1", "Address1");
            _fieldMapping.Add("Adrs1", "Address1");
            _fieldMapping.Add("Address2", "Address2");
            _fieldMapping.Add("Addr 2", "Address2");
            _fieldMapping.Add("Adrs2", "Address2");
            _fieldMapping.Add("City", "City");
            _fieldMapping.Add("ville", "City");
            _fieldMapping.Add("CDVILLE", "City");
            _fieldMapping.Add("Province", "Province");
            _fieldMapping.Add("PROV", "Province");
            _fieldMapping.Add("CDPROVET", "Province");
            _fieldMapping.Add("Country", "Country");
            _fieldMapping.Add("Pays", "Country");
            _fieldMapping.Add("PostalCode", "PostalCode");
            _fieldMapping.Add("Code postal", "PostalCode");
            _fieldMapping.Add("CodePostal", "PostalCode");
            _fieldMapping.Add("Ref", "Ref");
            _fieldMapping.Add("SUPPL ID", "Ref");
            _fieldMapping.Add("ID", "Ref");
            _fieldMapping.Add("Phone", "Phone");
            _fieldMapping.Add("tel", "Phone");
            _fieldMapping.Add("Telephone", "Phone");
            _fieldMapping.Add("Cell", "Cell");
            _fieldMapping.Add("telephone 2", "Cell");
            _fieldMapping.Add("TELAUTRE", "Cell");
            _fieldMapping.Add("Fax", "Fax");
            _fieldMapping.Add("Telecopieur", "Fax");
            _fieldMapping.Add("telfax", "Fax");
            _fieldMapping.Add("Email", "Email");
            _fieldMapping.Add("courriel", "Email");
            _fieldMapping.Add("WebSite", "WebSite");
            _fieldMapping.Add("Site web", "WebSite");
            _fieldMapping.Add("Notes", "Notes");
            _fieldMapping.Add("note", "Notes");            
            _fieldMapping.Add("Accounting", "Accounting");            
            _fieldMapping.Add("Name", "Name");
            _fieldMapping.Add("Contact", "Name");
            _fieldMapping.Add("Personne contact", "Name");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.WebsiteManageAll);
            // Must run before any click handler, because BindPropertyList reads the mapping during
            // cmdUpload_Click.
            MappingField();
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // The temp file path in session is the only state that distinguishes the mapping step
            // from the upload step.
            var uploaded = (Session[ImportFile]!=null);            
            step2.Visible = uploaded;
            step1.Visible = !uploaded;
        }

        public char Delimiter
        {
            get
            {
                // Tab is the default. Otherwise only the first character of the text box counts,
                // so entering ";" or ";;" both give ';'.
                var c = '\t';
                if (txtDelimiter.Text.Length > 0) c = txtDelimiter.Text[0];
                return c;
            }
        }

        protected void cmdUpload_Click(object sender, EventArgs e)
        {
            try
            {
                string physicalFilePath = System.IO.Path.GetTempFileName();
                file.SaveAs(physicalFilePath);
                // The reader is told the file has a header row, so ReadNextRecord below returns
                // the first data row and not the headers.
                using var csv = new CsvReader(new StreamReader(physicalFilePath, Encoding), true, Delimiter);
                // The path is stored before the read is checked, so a file that cannot be read
                // still switches the page to step 2 and is left for cmdRestart_Click to delete.
                Session[ImportFile] = physicalFilePath;
                if (!csv.ReadNextRecord())
                {
                    UserMessage.AddMessage(MsgCategory.Error, "Impossible de lire le fichier");
                    return;
                }
                var headers = csv.GetFieldHeaders();
                // Only the first 17 columns have controls. Extra columns fall through the switch
                // without a dropdown and can never be imported.
                for (int i = 0; i < csv.FieldCount; i++)
                {
                    var v = csv[i];
                    // A row with more fields than headers gets an empty header, which matches no
                    // alias and leaves the blank choice selected.
                    var h = i < headers.Length ? headers[i] : string.Empty;
                    switch (i)
                    {
                        case 0:
                            txtField1.Text = v;
                            txtHeader1.Text = h;
                            BindPropertyList(lstField1, h);
                            break;
                        case 1:
                            txtField2.Text = v;
                            txtHeader2.Text = h;
                            BindPropertyList(lstField2, h);
                            break;
                        case 2:
                            txtField3.Text = v;
                            txtHeader3.Text = h;
                            BindPropertyList(lstField3, h);
                            break;
                        case 3:
                            txtField4.Text = v;
                            txtHeader4.Text = h;
                            BindPropertyList(lstField4, h);
                            break;
                        case 4:
                            txtField5.Text = v;
                            txtHeader5.Text = h;
                            BindPropertyList(lstField5, h);
                            break;
                        case 5:
                            txtField6.Text = v;
                            txtHeader6.Text = h;
                            BindPropertyList(lstField6, h);
                            break;
                        case 6:
                            txtField7.Text = v;
                            txtHeader7.Text = h;
                            BindPropertyList(lstField7, h);
                            break;
                        case 7:
                            txtField8.Text = v;
                            txtHeader8.Text = h;
                            BindPropertyList(lstField8, h);
                            break;
                        case 8:
                            txtField9.Text = v;
                            txtHeader9.Text = h;
                            BindPropertyList(lstField9, h);
                            break;
                        case 9:
                            txtField10.Text = v;
                            txtHeader10.Text = h;
                            BindPropertyList(lstField10, h);
                            break;
                        case 10:
                            txtField11.Text = v;
                            txtHeader11.Text = h;
                            BindPropertyList(lstField11, h);
                            break;
                        case 11:
                            txtField12.Text = v;
                            txtHeader12.Text = h;
                            BindPropertyList(lstField12, h);
                            break;
                        case 12:
                            txtField13.Text = v;
                            txtHeader13.Text = h;
                            BindPropertyList(lstField13, h);
                            break;
                        case 13:
                            txtField14.Text = v;
                            txtHeader14.Text = h;
                            BindPropertyList(lstField14, h);
                            break;
                        case 14:
                            txtField15.Text = v;
                            txtHeader15.Text = h;
                            BindPropertyList(lstField15, h);
                            break;
                        case 15:
                            txtField16.Text = v;
                            txtHeader16.Text = h;
                            BindPropertyList(lstField16, h);
                            break;
                        case 16:
                            txtField17.Text = v;
                            txtHeader17.Text = h;
                            BindPropertyList(lstField17, h);
                            break;                            
                    }
                }
            }
            catch (Exception exception)
            {
                UserMessage.AddMessage(MsgCategory.Error, exception.Message);
            }
        }

        private void BindPropertyList(ListControl lst, string header)
        {
            // Rebuilds the list from scratch so a second upload does not append duplicate choices.
            lst.Items.Clear();
            // The leading blank item means "not imported". GetColumnIndexFor is never asked for an
            // empty property, so such a column is ignored.
            lst.Items.Add(string.Empty);
            lst.Items.AddRange(_fieldMapping.Values.Distinct().OrderBy(a => a).Select(p => new ListItem(p)).ToArray());
            string value;
            // An unknown header leaves value null, so nothing is marked selected and the list
            // shows its first, blank item. For example, the header "Code postal" resolves to
            // "PostalCode" and preselects that entry.
            _fieldMapping.TryGetValue(Util.StripAccent(header), out value);
            foreach (ListItem listItem in lst.Items)
            {
                if (value != null && value.Equals(Util.StripAccent(listItem.Value), StringComparison.CurrentCultureIgnoreCase))
                {
                    listItem.Selected = true;
                    break;
                }
            }
        }

        protected void cmdRestart_Click(object sender, EventArgs e)
        {
            // Deleting the file and clearing the session entry makes Page_PreRender show step 1
            // again.
            if (Session[ImportFile] is string path)
            {
                File.Delete(path);
            }
            Session[ImportFile] = null;
        }

        /// <summary>
        /// Normalizes a category Ref or Title for lookup: letters and digits only, diacritics
        /// stripped, lowercase. Ensures e.g. "M2.2", "M2 2" and "M22" all match the same key.
        /// </summary>
        private static string NormalizedCategoryRef(string refOrTitle)
        {
            if (refOrTitle == null)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            foreach (char c in refOrTitle)
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }
            // Filtering happens before lowercasing. For example, "M2.2" keeps "M22" and becomes
            // "m22", and null gives the empty key.
            return Util.StripAccent(sb.ToString()).ToLower();
        }

        protected void cmdImport_Click(object sender, EventArgs e)
        {
            // Reads the temp file saved by cmdUpload_Click. It only exists while the session entry
            // is set, which is what makes step 2 visible.
            using var csv = new CsvReader(new StreamReader(Session[ImportFile] as string, Encoding, true), true, Delimiter);
            var type = (CategoryType)Util.StrToInt(lstCategoryType.SelectedValue);

            iRef = GetColumnIndexFor("Ref");
            if (iRef == -1)
            {
                // Without a Ref column the title column doubles as the matching key for every row.
                UserMessage.AddMessage(MsgCategory.Info, "Pas de colonne Ref, utilise le nom");
            }
            iTitle = GetColumnIndexFor("Title");
            if (iTitle == -1)
            {
                UserMessage.AddMessage(MsgCategory.Error, "Doit contenir une colonne avec le Titre");
                return;
            }
            iParent = GetColumnIndexFor(ParentCat);           
            iAddress1 = GetColumnIndexFor("Address1");
            iAddress2 = GetColumnIndexFor("Address2");
            iCity = GetColumnIndexFor("City");
            iProvince = GetColumnIndexFor("Province");
            iCountry = GetColumnIndexFor("Country");
            iPostalCode = GetColumnIndexFor("PostalCode");
            iPhone = GetColumnIndexFor("Phone");
            iCell = GetColumnIndexFor("Cell");
            iFax = GetColumnIndexFor("Fax");
            iEmail = GetColumnIndexFor("Email");
            iWebSite = GetColumnIndexFor("WebSite");
            iAccounting = GetColumnIndexFor("Accounting");
            iName = GetColumnIndexFor("Name");            
            iNotes = GetColumnIndexFor("Notes");
            // Keys are normalized with NormalizedCategoryRef, so file values and stored values are
            // compared in the same form.
            var catRefDictionnary = new Dictionary<string, Category>(StringComparer.CurrentCultureIgnoreCase);            
            var list = Db.Categories.FindByType(type);
            if (iRef != -1)
            {
                foreach (var c in list.Where(c => !string.IsNullOrWhiteSpace(c.Ref)))
                {
                    catRefDictionnary[NormalizedCategoryRef(c.Ref)] = c;
                }
                // Titles are added after refs, so when a title and another category's ref
                // normalize to the same key, the category with that title wins.
                foreach (var c in list.Where(c => !string.IsNullOrWhiteSpace(c.Title)))
                {
                    catRefDictionnary[NormalizedCategoryRef(c.Title)] = c;
                }
            }
            else
            {
                foreach (var c in list.Where(c => !string.IsNullOrWhiteSpace(c.Title)))
                {
                    catRefDictionnary[NormalizedCategoryRef(c.Title)] = c;
                }
            }

            while (csv.ReadNextRecord())
            {
                // Rows are matched on the Ref column when mapped, otherwise on the Title column.
                // For example, "M2 2" in the file finds an existing category whose Ref is "M2.2".
                string rawRef = (iRef == -1) ? csv[iTitle] : csv[iRef];
                string refKey = NormalizedCategoryRef(rawRef);
                Category category;
                // A miss creates a category only when chkImportNew is checked, and a hit updates
                // one only when chkImportExisting is checked. Skipped rows are not counted.
                if (!catRefDictionnary.TryGetValue(refKey, out category))
                {
                    if (!chkImportNew.Checked) continue;

                    category = new Category();
                    category.Type = type;
                    if (iRef != -1)
                    {
                        // The stored Ref is the normalized key, not the raw cell, so "M2.2" is
                        // saved as "m22".
                        category.Ref = refKey;
                    }
                    _iCreated++;
                }
                else
                {
                    if (!chkImportExisting.Checked) continue;

                    _iExisting++;

                    if (string.IsNullOrWhiteSpace(category.Ref))
                    {
                        // Existing categories without a Ref get the normalized key, so later
                        // imports can match them by Ref.
                        category.Ref = refKey;
                    }
                }

                if (iParent != -1)
                {
                    // The parent is found or created by title through GetCategory. A blank parent
                    // cell yields 0.
                    category.IdParent = GetCategory(csv[iParent], type);
                }
                else
                {
                    // With no parent column mapped, every imported category is set under the root category.
                    category.IdParent = Oblelor.Database.DatabaseCategory.IdRoot;
                }
                // The title column is always written, even for existing categories, while other
                // properties are only written when their column is mapped.
                category.TitleFr = Util.LowerCaseName(csv[iTitle]);
                if (string.IsNullOrWhiteSpace(category.TitleFr))
			    {
                    // Falls back to the raw matching value, which gives a title when the Ref
                    // column is filled and the title cell is blank.
                    category.TitleFr = rawRef;
                }
                if (iAddress1 != -1) category.Address1 = Util.LowerCaseName(csv[iAddress1]);
                if (iAddress2 != -1) category.Address2 = Util.LowerCaseName(csv[iAddress2]);
                if (iCity != -1) category.City = Util.LowerCaseName(csv[iCity]);
                if (iProvince != -1) category.Province = csv[iProvince];
                if (iCountry != -1) category.Country = csv[iCountry];
                if (iPostalCode != -1) category.PostalCode = csv[iPostalCode];
                if (iPhone != -1) category.Phone = csv[iPhone];
                if (iCell != -1) category.Cell = csv[iCell];
                if (iFax != -1) category.Fax = csv[iFax];
                if (iWebSite != -1) category.WebSite = csv[iWebSite];
                if (iEmail != -1) category.Email = csv[iEmail]?.ToLower();
                if (iAccounting != -1) category.Accounting = csv[iAccounting];
                if (iName != -1) category.Name = Util.LowerCaseName(csv[iName]);
                // The combined address is rebuilt from the category's current values, so for an
                // existing category an unmapped column contributes its previously stored value.
                // Each non-blank part goes on its own line.
                var address = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(category.Address1))
                {
                    address.AppendLine(category.Address1);
                }
                if (!string.IsNullOrWhiteSpace(category.Address2))
			    {
                    address.AppendLine(category.Address2);
                }
			    if (!string.IsNullOrWhiteSpace(category.City))
			    {
                    address.AppendLine(category.City);
			    }
                if (!string.IsNullOrWhiteSpace(category.Province))
                {
                    address.AppendLine(category.Province);
                }
                // A country equal to "Canada", ignoring case, is left out of the combined address;
                // any other country is included.
                if (!string.IsNullOrWhiteSpace(category.Country) && !category.Country.Equals("Canada", StringComparison.CurrentCultureIgnoreCase))
                {
                    address.AppendLine(category.Country);
                }
                if (!string.IsNullOrWhiteSpace(category.PostalCode))
                {
                    address.AppendLine(category.PostalCode);
                }
                category.Address = address.ToString();
			    if (iNotes != -1) category.Notes = csv[iNotes];
                category.Save();
			    // Registers the saved category under this row's key, so a later row with the same
			    // key updates it. That later row counts as existing and needs chkImportExisting.
			    catRefDictionnary[refKey] = category;
            }
            // _iCreated counts new categories built from file rows, not parents created by
            // GetCategory.
            UserMessage.AddMessage(MsgCategory.Info, String.Format("Importer {0} nouvelle catégories. {1} existantes", _iCreated, _iExisting));
        }

        /// <summary>
        /// Finds a category of the given type by case-insensitive title after passing the name
        /// through Util.LowerCaseName, creating it when absent, and returns its Id.
        /// </summary>
        private int GetCategory(string categoryName, CategoryType type)
        {
            if (string.IsNullOrWhiteSpace(categoryName))
            {
                // 0 is returned for a blank name instead of creating an untitled category.
                return 0;
            }
            categoryName = Util.LowerCaseName(categoryName);
            // Loads all categories through Db.Categories.Find() and filters them in memory, once
            // per call, which is once per row when a parent column is mapped.
            var category = Db.Categories.Find().FirstOrDefault(c => c.Type == type && string.Equals(c.Title, categoryName, StringComparison.CurrentCultureIgnoreCase));
            if (category == null)
            {
                category = new Category();
                category.Active = true;
                category.Type = type;
                category.TitleFr = categoryName;
                // New parents start under the root. Any name other than "Importé" is then moved
                // under an "Importé" category of the same type.
                category.IdParent = Oblelor.Database.DatabaseCategory.IdRoot;
                if (category.Type == type && (categoryName != "Importé"))
                {
                    // The recursive call for "Importé" stops there because that name skips this
                    // branch, so the recursion is at most one level deep.
                    category.IdParent = GetCategory("Importé", type);
                }
                category.Save();
            }
            return category.Id;
        }

        /// <summary>
        /// The dropdowns are checked in column order, so when two columns select the same property
        /// the leftmost one wins. The result is a zero-based index into the record, or -1.
        /// </summary>
        private int GetColumnIndexFor(string property)
        {
            if (lstField1.SelectedValue == property) return 0;
            if (lstField2.SelectedValue == property) return 1;
            if (lstField3.SelectedValue == property) return 2;
            if (lstField4.SelectedValue == property) return 3;
            if (lstField5.SelectedValue == property) return 4;
            if (lstField6.SelectedValue == property) return 5;
            if (lstField7.SelectedValue == property) return 6;
            if (lstField8.SelectedValue == property) return 7;
            if (lstField9.SelectedValue == property) return 8;
            if (lstField10.SelectedValue == property) return 9;
            if (lstField11.SelectedValue == property) return 10;
            if (lstField12.SelectedValue == property) return 11;
            if (lstField13.SelectedValue == property) return 12;
            if (lstField14.SelectedValue == property) return 13;
            if (lstField15.SelectedValue == property) return 14;
            if (lstField16.SelectedValue == property) return 15;
            if (lstField17.SelectedValue == property) return 16;
            return -1;
        }
    }
}
