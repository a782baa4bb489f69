/*
 * Admin page for the image-and-link boxes of one set, chosen by the set query value (1 when
 * missing). Boxes are loaded and saved as a whole list through InfoBox settings. Page_Load checks
 * permission and handles a delete request. RenderInfoBoxes writes each box with delete and edit
 * icons for the page's scripts, and cmdSaveBox_Click creates or updates a box and stores an
 * optional image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;

namespace WebSite.Admin
{
    public partial class HomePageInfoBox : Page
    {
        /// <summary>
        /// Accepted image upload extensions, compared after lower-casing.
        /// </summary>
        private static readonly HashSet<string> ImageExtensions = new HashSet<string> { ".jpg", ".jpeg", ".png", ".gif", ".webp" };

        private int Set
        {
            get { return Pos.Shared.Util.StrToInt(Request.QueryString["set"], 1); }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Pos.Shared.Permission.OnlineConfigInfoBox);

            var idDelete = Pos.Shared.Util.StrToInt(Request.QueryString["delete"]);
            if (idDelete != 0)
            {
                var boxes = InfoBox.LoadFromSettings(Set);
                // RemoveAll returns how many boxes had that id; the list is saved only when at
                // least one was removed.
                int i = boxes.RemoveAll(b => b.Id == idDelete);
                if (i != 0)
                {
                    InfoBox.SaveToSettings(boxes, Set);
                    WebSite.UserMessage.AddMessage(WebSite.MsgCategory.SUCCESS, "Boite image et lien effacée");
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.WARN, "Boite image et lien non trouvé");
                }
                // Redirecting to the bare path drops the query string, so reloading the page does
                // not delete again.
                Response.Redirect(Request.Path);
            }
        }

        public string RenderInfoBoxes
        {
            get { return FormatInfoBox(Set); }
        }

        private static string FormatInfoBox(int set)
        {
            var boxes = InfoBox.LoadFromSettings(set);
            var row = new System.Text.StringBuilder();
            foreach (var box in boxes)
            {
                row.AppendFormat(@"<span class=lang{0}>", box.Lang);
                row.Append(box.RenderHtml());
                row.Append(string.Format(@"<img src=""/images/pos/delete.png"" title=""Effacer"" class=imgDelete 
onclick=""InfoBoxDelete({0}, '{1}')"" />", box.Id, JsAttribute(box.Title1)));
                // The edit icon passes every editable field to InfoBoxEdit; strings go through
                // JsAttribute while Id and DisplayOrder are inserted as numbers.
                row.Append(string.Format(@"<img src=""/admin/images/edit.png"" title=""Modifier"" class=imgModify 
onclick=""InfoBoxEdit({0}, '{1}', '{2}', '{3}', '{4}', {5})"" />",
                    box.Id, JsAttribute(box.Lang), JsAttribute(box.UrlNavigation), JsAttribute(box.Title1),
                    JsAttribute(box.Title2), box.DisplayOrder));
                row.Append(@"</span>");

            }
            return row.ToString();
        }

        /// <summary>The text as a JavaScript string's content inside an HTML attribute.</summary>
        private static string JsAttribute(string text) => System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(text));

        protected void cmdSaveBox_Click(object sender, EventArgs e)
        {
            var boxes = InfoBox.LoadFromSettings(Set);

            int id = Pos.Shared.Util.StrToInt(txtMessageBoxId.Value);
            // An id of 0, or one not in the list, creates a new box whose id is one above the
            // current maximum, or 1 for an empty list. Lang is only set on new boxes.
            InfoBox box = boxes.FirstOrDefault(b => b.Id == id);
            if(box == null)
            {
                box = new InfoBox();
                box.Lang = txtLang.Value;
                box.Id = 1; //the first must be 1
                if(boxes.Any())
                    box.Id = boxes.Max(b => b.Id) + 1;
                boxes.Add(box);
            }
            box.Title1 = txtTitle1.Text;
            box.Title2 = txtTitle2.Text;
            box.UrlNavigation = txtUrl.Text;
            box.DisplayOrder = Pos.Shared.Util.StrToInt(txtDisplayOrder.Text);

            if (file.HasFile)
            {
                var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
                // A rejected extension returns before SaveToSettings, so the text changes made
                // above are not stored either.
                if (!ImageExtensions.Contains(extension))
                {
                    UserMessage.AddMessage(MsgCategory.Error, "L'image doit être un fichier " + string.Join(", ", ImageExtensions), "Image invalide");
                    return;
                }
                var newFilePath = "/images/infobox/" + Pos.Shared.Util.MakeValidFileName(file.FileName);
                // An existing file with the cleaned name is never overwritten; a random GUID name
                // with the same extension is used instead.
                if (File.Exists(Server.MapPath(newFilePath)))
                    newFilePath = "/images/infobox/" + Guid.NewGuid().ToString("N") + extension;
                var newFilePathServer = Server.MapPath(newFilePath);
                Pos.Shared.Util.CreateFolderIfNeeded(newFilePathServer);
                file.SaveAs(newFilePathServer);
                box.UrlImage = newFilePath;
            }
            // Without a new upload the box keeps its previous UrlImage.
            InfoBox.SaveToSettings(boxes, Set);
        }
    }
}
