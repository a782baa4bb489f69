/*
 * Admin page that shows and edits internal settings held in Settings.Current, after checking the
 * Settings permission. On the first request Bind copies each setting into its control. On later
 * postbacks the controls keep the posted values, and cmdSave_Click reads them back. Most values
 * are written through Update with a string key. The MySql fields and the portfolio flags are
 * assigned on the object, and the portfolio block is then stored as one JSON string.
 */
using Pos.Admin;
using Pos.Shared;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Admin
{
    public partial class InternalSettings : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Called on every load, postbacks included, before any control is filled.
            SessionVariable.EnsurePermission(Pos.Shared.Permission.Settings);

            // Binding only on the first request keeps the user's posted edits from being
            // overwritten before cmdSave_Click reads them.
            if (!IsPostBack)
            {
                Bind();
            }
        }

        private void Bind()
        {
            var s = Settings.Current;

            txtEnableRecycleProductCategory.Text = s.RecycleCategory.ToString();
            
            // The dropdown values are the integer values of the GroupBy enum, so the enum is cast
            // to int before being turned into text.
            lstGroupProducts.SelectedValue = ((int)s.GroupBy).ToString();
            chkGroupInactiveProduct.Checked = s.GroupInactifProduct;

            txtMySqlDatabase.Text = s.MySqlDatabase;
            txtMySqlUsername.Text = s.MySqlUsername;
            txtMySqlPassword.Text = s.MySqlPassword;

            Tax.Cache('S');
            Tax.Cache('Z');

            chkPrixAvecTaxes.Checked = s.PriceIncludeTaxes;

            chkEnableExpirationPerStore.Checked = s.EnableExpirationPerStore;

            chkModulePortfolio.Checked = s.ModulePortfolioSettings.Enable;
            chkModulePortfolioCanCreated.Checked = s.ModulePortfolioSettings.CanCreate;
        }

        protected void cmdSave_Click(object sender, EventArgs e)
        {
            var s = Settings.Current;
            s.Update("EnableRecycleProductCategory", txtEnableRecycleProductCategory.Text);
            // Saved as the selected value text, which is the enum's integer in string form,
            // matching how Bind selects it.
            s.Update("GroupBy", lstGroupProducts.SelectedValue);
            s.Update("GroupInactifProduct", chkGroupInactiveProduct.Checked);
            s.Update("PriceIncludeTaxes", chkPrixAvecTaxes.Checked);

            s.Update("EnableExpirationPerStore",chkEnableExpirationPerStore.Checked);

            s.MySqlDatabase = txtMySqlDatabase.Text;
            s.MySqlUsername = txtMySqlUsername.Text;
            s.MySqlPassword = txtMySqlPassword.Text;

            // Both flags are set on the shared object first, then the whole object is serialized
            // with Newtonsoft.Json and stored under one key.
            s.ModulePortfolioSettings.Enable = chkModulePortfolio.Checked;
            s.ModulePortfolioSettings.CanCreate = chkModulePortfolioCanCreated.Checked;

            s.Update("_ModulePortfolioSettings", Newtonsoft.Json.JsonConvert.SerializeObject(s.ModulePortfolioSettings));
        }
    }
}
