/*
 * Home page code-behind that gives its markup two values. One is a script block carrying
 * translated texts for contact details, address and opening hours. The other is the Facebook chat
 * setting.
 */
using Pos.Shared;
using System;

namespace WebSite
{
    public class HomePage : Admin.AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        public string RenderScripts
        {
            get
            {
                // Each key is registered on this page first, so the Render call below emits
                // exactly these six texts. A key added after Render would not appear.
                Translation.AddToPage(this, "Contact");
                Translation.AddToPage(this, "Address");
                Translation.AddToPage(this, "OpenHours");
                Translation.AddToPage(this, "OpenHoursExceptions");
                Translation.AddToPage(this, "Open");
                Translation.AddToPage(this, "Closed");

                return Translation.Render(this);
            }
        }

        public string FacebookMessenger
        {
            get
            {
                return Settings.Get("_FacebookChat");
            }
        }
    }
}
