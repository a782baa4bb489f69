using System.Web.UI;
using Newtonsoft.Json;

namespace Pos.Shared
{
    public static class UtilWeb
    {
        /// <summary>Declares a javascript variable holding the value in JSON, at the top of the page's form.</summary>
        public static void RegisterJavascriptVariable(Control control, string name, object value)
        {
            var page = control as Page ?? control.Page;
            page.ClientScript.RegisterClientScriptBlock(typeof(UtilWeb), name, $"var {name} = {JsonConvert.SerializeObject(value)};", true);
        }
    }
}
