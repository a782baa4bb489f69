using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json;
using Oblelor;
using Pos.Shared;

namespace WebSite
{
    /// <summary>The public master page (fr/MP.Master): the category menu, the user's messages, the analytics tags and the custom CSS and JS.</summary>
    public class MP : MasterPage
    {
        /// <summary>The home page's message in the current language (settings _HomePageMessageFr/En).</summary>
        public static string HomePageMessage => Translation.IsFrench ? Settings.Current.HomePageMessageFr : Settings.Current.HomePageMessageEn;

        /// <summary>
        /// Appends the product categories under parent as a list of links, opening the branch of the
        /// selected category; with a listing, each link keeps its filters. Returns how many it listed.
        /// </summary>
        public static int AddCategoriesToMenu(StringBuilder sb, int level, Category parent, Category selected, ProductListing listing = null)
        {
            var children = parent == null ? new Category[0] : parent.GetChildren().Where(c => c.Type == CategoryType.Category).ToArray();
            if (children.Length == 0)
            {
                return 0;
            }
            sb.Append($"<ul class=\"menu-level-{level}\">");
            foreach (var category in children)
            {
                var isSelected = selected != null && selected.Id == category.Id;
                var url = listing == null ? category.GetUrl() : listing.ToUrlWithCategory(category.Id, out _);
                sb.Append($"<li class=\"category-{category.Id}{(isSelected ? " active" : "")}\"><a href=\"{HttpUtility.HtmlAttributeEncode(url)}\">{HttpUtility.HtmlEncode(category.Title)}</a>");
                if (selected != null && (isSelected || selected.IdCategoryParents.Contains(category.Id)))
                {
                    AddCategoriesToMenu(sb, level + 1, category, selected, listing);
                }
                sb.Append("</li>");
            }
            sb.Append("</ul>");
            return children.Length;
        }

        /// <summary>
        /// Adds to the head the tag of each analytics service whose setting is set (Google's gtag.js, Facebook's pixel), in the
        /// form the service publishes it, which defines the gtag and fbq that the pages call; then, after the site's own, the
        /// custom CSS and JS that the admin's editor writes (admin/config/FileEditor.aspx), when they exist.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            var settings = Settings.Current;
            var head = new StringBuilder();
            var googleIds = new[] { settings.Get("GoogleAnalytics"), settings.GoogleAdsConversionId }.Where(id => !string.IsNullOrWhiteSpace(id)).ToList();
            if (googleIds.Count > 0)
            {
                head.Append($"<script async src=\"https://www.googletagmanager.com/gtag/js?id={HttpUtility.UrlEncode(googleIds[0])}\"></script>")
                    .Append("<script>window.dataLayer = window.dataLayer || []; function gtag(){dataLayer.push(arguments);} gtag('js', new Date());");
                googleIds.ForEach(id => head.Append($" gtag('config', {JsonConvert.SerializeObject(id)});"));
                head.Append("</script>");
            }
            if (!string.IsNullOrWhiteSpace(settings.FacebookPixel))
            {
                head.Append("<script>!function(f,b,e,v,n,t,s){if(f.fbq)return;n=f.fbq=function(){n.callMethod?n.callMethod.apply(n,arguments):n.queue.push(arguments)};if(!f._fbq)f._fbq=n;n.push=n;n.loaded=!0;n.version='2.0';n.queue=[];t=b.createElement(e);t.async=!0;t.src=v;s=b.getElementsByTagName(e)[0];s.parentNode.insertBefore(t,s)}(window,document,'script','https://connect.facebook.net/en_US/fbevents.js');")
                    .Append($" fbq('init', {JsonConvert.SerializeObject(settings.FacebookPixel)}); fbq('track', 'PageView');</script>");
            }
            foreach (var file in new[] { "/css/oblelor-custom.css", "/js/oblelor-custom.js" })
            {
                var path = Server.MapPath(file);
                if (File.Exists(path))
                {
                    var url = file + "?v=" + File.GetLastWriteTimeUtc(path).Ticks;
                    head.Append(file.EndsWith(".css") ? $"<link href=\"{url}\" rel=\"stylesheet\" />" : $"<script src=\"{url}\"></script>");
                }
            }
            Page.Header.Controls.Add(new LiteralControl(head.ToString()));
        }

        /// <summary>The menu of the categories under the root.</summary>
        protected string CategoryMenu
        {
            get
            {
                var sb = new StringBuilder();
                AddCategoriesToMenu(sb, 0, GlobalDb.DefaultNotNull.Categories.GetRoot(), null);
                return sb.ToString();
            }
        }
    }
}
