/*
 * The Brands page only enforces the brand-editing permission on load. BrandsListingHandler is a
 * JSON API under the path "BrandsListingHandler" that returns the manufacturers or suppliers list
 * from the category data.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Oblelor.Admin.Api;
using Oblelor.Api;
using Pos.Client.Data;
using Pos.Shared;
using Pos.Shared.ModelNotMapped;

namespace WebSite.Admin
{
    public class Brands : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            EnsurePermission(Permission.EDIT_BRAND);
        }

	}

    public class BrandsListingHandler : ApiBaseJson
    {
		public const string Url = "BrandsListingHandler";
        public override string HandlerPath => Url;

        public BrandsListingHandler() : base(true)
        {
        }

        public override object _ProcessRequest(HttpContext context)
        {
            return Db.Categories.GetManufacturersOrSuppliers();
        }
    }
}
