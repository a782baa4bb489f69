/*
 * Lets an administrator edit the site's custom JavaScript file or one of two custom stylesheets.
 * The page and the save endpoint share GetFileNameFromQueryString, so the same type and file query
 * values select the same physical file for both loading and saving. Saving writes the raw request
 * body over that file and deletes the file when the body is empty.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Pos.Shared;

using System.IO;
using Oblelor.Api;

namespace WebSite.Admin.config
{
    public class FileEditor : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl h1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl editor;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                var file = ApiEditorSave.GetFileNameFromQueryString(Context);
                // A missing file leaves the editor empty instead of failing, so a first visit
                // starts from a blank file.
                if (File.Exists(file))
                {
                    editor.InnerText = File.ReadAllText(file);
                }

                var titre = "JavaScript ajouter au site web";
                // The title is chosen from the mapped path, not from the type parameter. A path
                // containing css gets a stylesheet title, and file=invoice narrows that to the
                // invoice stylesheet title.
                if ( file.Contains("css") )
                {
                    titre = "Feuille de style ajoutée au site web";
                    if ( Request.QueryString["file"] == "invoice")
                    {
                        titre = "Feuille de style ajoutée aux factures web";
                    }
                }

                if ( h1 != null )
                {
                    h1.InnerText = titre;
                }
                this.Page.Title = titre;
            }
        }
    }

    public class ApiEditorSave : ApiBaseJson
    {
        public override string HandlerPath
        {
            get
            {
                return "/admin/api/editor/save";
            }
        }        
        /// <summary>
        /// type=css maps to the invoice stylesheet when file=invoice and to the general stylesheet
        /// otherwise. Any other type, including a missing one, maps to the custom JavaScript file.
        /// </summary>
        public static string GetFileNameFromQueryString(HttpContext context)
        {
            var type = context.Request.QueryString["type"];
            string fileName;
            if ( type == "css")
            {
                if (context.Request.QueryString["file"] == "invoice")
                {
                    fileName = context.Server.MapPath("/css/oblelor-custom-invoice.css");
                }
                else
                {
                    fileName = context.Server.MapPath("/css/oblelor-custom.css");
                }
            }
            else
            {
                fileName = context.Server.MapPath("/js/oblelor-custom.js");
            }
            return fileName;
        }
        public override object _ProcessRequest(HttpContext context)
        {
            var file = GetFileNameFromQueryString(context);
            // Passing false to SaveAs writes only the request body, without headers, and replaces
            // the file's previous contents.
            context.Request.SaveAs(file, false);
            // Remove empty file
            if ( new FileInfo(file).Length == 0 )
            {
                File.Delete(file);
            }
            return true;
        }

        public ApiEditorSave() : base(true)
        {
        }
    }
}
