/*
 * Manages the ordered list of banners for users with configuration permission. Banner.Load and
 * Banner.Save read and write the whole list, so every change loads, edits and saves it in full.
 * The table built by WriteBannersEdit emits delete, up and down links carrying the banner id, and
 * Page_Load applies that action, saves, then redirects. Uploads store the file under the banners
 * folder, recompress images and put the new banner first.
 */
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WebSite.Admin;

namespace WebSite.Admin
{
    public class BannersPage : System.Web.UI.Page
    {
        protected HtmlGenericControl bilingualMsg;
        protected System.Web.UI.WebControls.FileUpload FileUploadBannerImage;
        protected TextBox txtBannerLink;
        protected CheckBox chkOpenLinkNewTab;
        protected TextBox txtNewBannerTitleFr;
        protected TextBox txtNewBannerTitleEn;
        protected Button cmdAddBanner;

        protected void Page_Load(object sender, EventArgs e)
        {
            SessionVariable.EnsurePermission(Permission.ALLOW_CONFIG);

            var id = Util.StrToGuid(Request.QueryString["id"]);
            bilingualMsg.Visible = Settings.Current.Bilingual;

            // Any request with a known banner id saves the list and redirects, even when the
            // action is unknown; the redirect drops the query string, so a reload does not repeat
            // the action.
            if(id != Guid.Empty)
            {
                var banners = Banner.Load();
                var banner = banners.FirstOrDefault(b => b.Id == id);
                if(banner == null)
                {
                    UserMessage.AddMessage(MsgCategory.WARNING, "Bannière n'existe pas");
                    return;
                }
                switch(Request.QueryString["action"])
                {
                    case "delete":
                        banners.Remove(banner);
                        UserMessage.AddMessage(MsgCategory.OK, "Bannière effacer");
                        break;
                    // Removes the banner, then reinserts it one slot earlier: for [A, B, C],
                    // moving B up gives index 1, then [A, C], then [B, A, C]. The edit table only
                    // offers up for banners after the first.
                    case "up":
                        var index = banners.IndexOf(banner);
                        banners.Remove(banner);
                        banners.Insert(index - 1, banner);
                        break;
                    // For [A, B, C], moving B down gives index 1, then [A, C], then an insert at 2
                    // for [A, C, B]; the link is only offered for banners before the last.
                    case "down":
                        var kindex = banners.IndexOf(banner);
                        banners.Remove(banner);
                        banners.Insert(kindex + 1, banner);
                        break;
                }
                Banner.Save(banners);

                Response.Redirect(Request.Url.AbsolutePath);
            }
        }

        protected void cmdAddBanner_Click(object sender, EventArgs e)
        {            
            if(!FileUploadBannerImage.HasFile)
            {
                return;
            }
            var banners = Banner.Load();

            var banner = new Banner
            {
                Url = txtBannerLink.Text,
                Id = Guid.NewGuid(),
                Title = new Bilingual(txtNewBannerTitleFr.Text, txtNewBannerTitleEn.Text),
                IsOpenNewTab = chkOpenLinkNewTab.Checked,
            };

            var baseFile = Server.MapPath("/images/pos/banners/");
            Util.CreateFolderIfNeeded(baseFile);
            // The upload name goes through MakeValidFileName and is used as is, so uploads with
            // the same resulting name share one file.
            var filename = Util.MakeValidFileName(FileUploadBannerImage.FileName);
            var fullFilename = baseFile + filename;

            FileUploadBannerImage.SaveAs(fullFilename);

            banner.ImageUrl = "/images/pos/banners/" + filename;

            if(!IsImage(fullFilename))
            {
                banner.IsImage = false;
            }
            else
            {
                banner.IsImage = true;
                try
                {
                    byte[] returnValue;
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(fullFilename))
                    {
                        // CompressToJpg receives the upload's byte length and 1920; a null result
                        // leaves the saved file untouched.
                        returnValue = Pos.Shared.Images.CompressToJpg(img, FileUploadBannerImage.FileBytes.Length, 1920);
                    }

                    // only overwrite if we could compress the image
                    if(returnValue != null)
                    {
                        File.WriteAllBytes(fullFilename, returnValue);
                    }
                }
                catch(Exception ex)
                {
                    // On a failure the banner is not added to the list, while the uploaded file
                    // stays on disk.
                    UserMessage.AddMessage(MsgCategory.ERROR, ex.Message, "Image invalid?");
                    return;
                }
            }
            // New banners go first in the list.
            banners.Insert(0, banner);
            Banner.Save(banners);

            txtBannerLink.Text = String.Empty;
        }

        private static HashSet<string> videoExtention = new HashSet<string> { "avi", "mpeg", "mp4", "m4p", "webm" };
        /// <summary>
        /// Classifies by extension only: anything outside the video set, including a file with no
        /// extension, counts as an image. "Clip.MP4" gives "mp4" and returns false.
        /// </summary>
        public static bool IsImage(string fullPath)
        {
            string ext = Path.GetExtension(fullPath).ToLower().Trim('.');
            return !videoExtention.Contains(ext);
        }

        protected string WriteBannersEdit
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<table>");

                int i = 0;

                var banners = Banner.Load();
                int count = banners.Count();

                foreach(var banner in Banner.Load())
                {
                    
                    sb.AppendFormat("<tr><td>");
                    sb.Append(banner.RenderSingle());
                    sb.Append("</td><td>");
                    if(i > 0)
                        sb.AppendFormat("<a href=\"?action=up&id={0}\"><img src=\"/admin/images/up.png\"></a><br>", banner.Id);
                    sb.AppendFormat("<a href=\"?action=delete&id={0}\"><img src=\"/images/pos/delete.png\"></a>", banner.Id);
                    // Up is rendered only when i > 0 and down only when i < count - 1, so with
                    // three banners the first gets delete and down, and the last gets up and
                    // delete.
                    if(i < count - 1)
                        sb.AppendFormat("<br><a href=\"?action=down&id={0}\"><img src=\"/admin/images/down.png\"></a>", banner.Id);
                    sb.Append("</td></tr>");
                    i++;         
                }
                sb.Append("</table>");
                return sb.ToString();
            }
        }

        
    }
}
