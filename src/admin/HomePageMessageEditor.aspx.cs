/*
 * Edits a bilingual home-page message stored in one of two places. If an id is given, the message
 * lives inside the home-page settings JSON as the Data of the module with that name; if not, it
 * lives in the global French and English message settings. On first load the two text boxes are
 * filled from that source, and on save they are written back to it. GetModule deserializes the
 * settings into _HomePageSetting and returns the matching module object, so cmdSave_Click changes
 * that object in place and then serializes all of _HomePageSetting back.
 */
namespace WebSite.Admin
{
    using Newtonsoft.Json;
    using Pos.Shared;
    using System;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using WebSite.Models;


    public partial class HomePageMessageEditor : System.Web.UI.Page
    {
        string _moduleName;
        HomePageSetting _HomePageSetting;

        protected TextBox txtMessageFr;
        protected TextBox txtMessageEn;
        protected ucFileUpload ucFileUpload;
        protected Button cmdSave;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The id is read on every request, postbacks included, because cmdSave_Click calls
            // GetModule again and needs the same module name.
            _moduleName = Request.QueryString["id"];

            SessionVariable.EnsurePermission(Permission.General);

            if (IsPostBack == false)
            {
                if (string.IsNullOrWhiteSpace(_moduleName) == false)
                {
                    var module = GetModule();

                    // A module with no Data leaves both boxes empty instead of falling back to the
                    // global message.
                    if (module != null && module.Data != null)
                    {
                        Bilingual bilingualMessage = JsonConvert.DeserializeObject<Bilingual>(module.Data);

                        txtMessageFr.Text = bilingualMessage.Fr;
                        txtMessageEn.Text = bilingualMessage.En;
                    }
                }
                else
                {
                    txtMessageFr.Text = Settings.Current.HomePageMessageFr;
                    txtMessageEn.Text = Settings.Current.HomePageMessageEn;
                }
            }
        }

        HomePageSetting.HomePagePageModule GetModule()
        {
            if (string.IsNullOrWhiteSpace(_moduleName) == false)
            {
                string data = Settings.Current.HomePageSettings;

                if (string.IsNullOrWhiteSpace(data) == false)
                {
                    _HomePageSetting = JsonConvert.DeserializeObject<HomePageSetting>(data);

                    // Returns null when no module name matches, and cmdSave_Click then saves to
                    // the global message settings instead.
                    return _HomePageSetting?.Modules.FirstOrDefault(m => m.Name == _moduleName);
                }
            }

            return null;
        }

        protected void cmdSave_Click(object sender, EventArgs e)
        {
            var module = GetModule();

            if (module != null)
            {
                module.Data = JsonConvert.SerializeObject(new Bilingual(txtMessageFr.Text, txtMessageEn.Text));
                Settings.Current.Update("_HomePageSettings", JsonConvert.SerializeObject(_HomePageSetting));
            }
            else
            {
                Settings.Current.Update("_HomePageMessageFr", txtMessageFr.Text);
                Settings.Current.Update("_HomePageMessageEn", txtMessageEn.Text);
            }
        }
    }
}
