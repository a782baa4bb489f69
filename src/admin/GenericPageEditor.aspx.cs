/*
 * Edits generic content pages under the configuration permission. Page_Load selects the page named
 * by the id query, 0 when missing. Page_PreRender runs after button handlers, so the page list and
 * the selected page it hands to the script reflect any postback work. Adding saves a new visible
 * page and redirects to its editor by the id it has after saving.
 */
using Oblelor.Admin.Api;
using Pos.Shared;
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebSite.Admin
{
    public class GenericPageEditor : AdminPage
    {
        private GenericPage _genericPage;
        protected Button cmdAddNew;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.EnsurePermission(Permission.ALLOW_CONFIG);

			var id = Util.StrToInt(Request.QueryString["id"], 0);
            _genericPage = GenericPage.Select(id);
        }
        protected void Page_PreRender(object sender, EventArgs e)
        {
            UtilWeb.RegisterJavascriptVariable(this, "_pages", GenericPage.FindAll());
			UtilWeb.RegisterJavascriptVariable(this, "_genericPage", _genericPage);
        }

        protected void cmdAddNew_Click(object sender, EventArgs e)
        {
            var newPage = new GenericPage();
            newPage.Visible = true;
            newPage.Save();
            Response.Redirect(string.Format("GenericPageEditor.aspx?id={0}", newPage.Id));
        }
    }
}
