/*
 * Page that makes sure a "from" query value is present. Without one, it redirects to the same URL
 * with "from" set to a fixed version string, appended unencoded.
 */
using Pos.Shared;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using WebSite;

namespace WebSite.Admin
{
    public partial class Versions : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Request.QueryString["from"]))
            {
                var url = UtilUrl.AppendQueryString(Request.Url, "from", "9.68.5.0", encode: false);
                Response.Redirect(url);
            }
        }
    }
}
