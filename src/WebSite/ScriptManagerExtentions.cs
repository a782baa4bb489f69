using System;
using System.Linq;
using System.Web.UI;

namespace WebSite
{
    public static class ScriptManagerExtentions
    {
        /// <summary>Adds the CSS classes to the page's body, by a startup script; an argument may hold several, separated by spaces.</summary>
        public static void SetBodyClass(this ClientScriptManager clientScript, params string[] cssClasses)
        {
            foreach (var cssClass in cssClasses.SelectMany(c => c.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
            {
                clientScript.RegisterStartupScript(typeof(ScriptManagerExtentions), "bodyClass-" + cssClass,
                    $"document.body.classList.add('{cssClass.Replace("'", "\\'")}');", true);
            }
        }
    }
}
