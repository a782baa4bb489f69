/*
 * Updates the referral settings from one request and replies "ok". The enable query value goes to
 * EnableReferrals whenever it is present, even if empty, and the first posted form value, whatever
 * its field name, replaces the Referrals setting.
 */
using Pos.Shared;
using System.Web;

namespace WebSite.Admin
{
    public class AjaxReferral : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            var enable = context.Request.QueryString["enable"];
            if(enable != null)
            {
                Settings.Current.Update("EnableReferrals", enable);
            }
            if(context.Request.Form.Count > 0)
            {
                var list = context.Request.Form[0];
                Settings.Current.Update("Referrals", list);
            }
            context.Response.ContentType = "text/plain";
            context.Response.Write("ok");
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
