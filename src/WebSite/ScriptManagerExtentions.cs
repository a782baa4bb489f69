using System.Web.UI;

namespace WebSite
{
    public static class ScriptManagerExtentions
    {
        /// <summary>Adds the CSS classes to the page's body, by a startup script.</summary>
        public static void SetBodyClass(this ClientScriptManager clientScript, params string[] cssClasses)
        {
            foreach (var cssClass in cssClasses)
            {
                clientScript.RegisterStartupScript(typeof(ScriptManagerExtentions), "bodyClass-" + cssClass,
                    $"document.body.classList.add('{cssClass.Replace("'", "\\'")}');", true);
            }
        }
    }
}
