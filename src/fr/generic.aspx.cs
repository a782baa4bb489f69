/*
 * Renders a content page chosen by the numeric id route value. It loads the page record and copies
 * its title and meta tags onto the page. It stores the path for Translation.LangInverted in
 * Page.Items. When the content holds the contact form marker, it adds the contact form script and
 * texts. An id with no record ends in a 404.
 */
using Oblelor.Controls.UploadFileControl2;
using Oblelor.Controls.YouTubeControl;
using Oblelor.Database;
using Oblelor.Mail;
using Oblelor.Security;
using Oblelor.Web;
using Pos.Receipt;
using Pos.Shared;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite.Fr
{
    public class GenericPage : System.Web.UI.Page
    {
        protected WebSite.GenericPage Data { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            var id = Util.ToInt(Page.RouteData.Values["id"]);
            Data = WebSite.GenericPage.Select(id);
            if (Data != null)
            {
                Title = Data.Title.ToString();
                // Empty meta values are skipped, so the page keeps whatever it already had.
                if (!Data.MetaDescription.IsEmpty)
                {
                    Page.MetaDescription = Data.MetaDescription.ToString();
                }
                if (!Data.MetaKeywords.IsEmpty)
                {
                    Page.MetaKeywords = Data.MetaKeywords.ToString();
                }

                // Path is indexed by Translation.LangInverted, and the result is left in
                // Page.Items under otherLang for other code in the same request to read.
                Page.Items["otherLang"] = Data.Path[Translation.LangInverted];

                if (Data.Content.Text?.Contains("[[formulaire-contact]]") == true)
                {
                    UtilWeb.AddJs(this, "/js/components/formulaire-contact.js");

                    Translation.AddMultipleToPage(Page, "Email", "FormFirstName", "FormLastName", "Send", "FormSubject", "FormConfirmation", "DocumentAdded", "RequiredField");
                    // The empty default means a missing FormSubjects text is skipped instead of
                    // being written to the page.
                    var subjects = Translation.GetText("FormSubjects", string.Empty);
                    if (!string.IsNullOrWhiteSpace(subjects))
                    {
                        Translation.AddTextToPage(Page, "FormSubjects", subjects);
                    }
                }
            }
            else
            {
                throw new HttpException(404, "Not found");
            }
        }
    }
}
