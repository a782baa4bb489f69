/*
 * Export page guarded by the export permission. The product button serializes every product from
 * Product.FindAll(false), using the shared JSON settings, into /export/product.json, replacing any
 * earlier export. It then shows a success message carrying that relative path so the file can be
 * downloaded.
 */
using Oblelor.Database;
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Admin
{
    public class Exporter : Page
    {
        protected Button cmdProduct;
		protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.ALLOW_EXPORT);
		}

        protected void cmdProduct_Click(object sender, EventArgs e)
        {
            var relativeFilePath = "/export/product.json";
			var path = Server.MapPath(relativeFilePath);
			Util.CreateFolderIfNeeded(path);
            var products = Product.FindAll(false);
            using (var writer = System.IO.File.CreateText(path))
            {
                JsonSerializer jsonSerializer = JsonSerializer.Create(Util.JsonSettings);
                jsonSerializer.Serialize(writer, products);
            }
            UserMessage.AddMessage(MsgCategory.OK, "Télécharger les produits", "Exportation complété", relativeFilePath);
        }
    }
}
