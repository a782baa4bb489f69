using System.Web.UI;

namespace WebSite
{
    public static class ScriptManagerExtentions
    {
        /// <summary>Adds the CSS class to the page's body, by a startup script.</summary>
        public static void SetBodyClass(ClientScriptManager clientScript, string cssClass)
        {
            clientScript.RegisterStartupScript(typeof(ScriptManagerExtentions), "bodyClass",
                $"document.body.classList.add('{cssClass.Replace("'", "\\'")}');", true);
        }
    }
}
