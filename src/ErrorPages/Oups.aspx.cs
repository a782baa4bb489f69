/*
 * Code-behind for the error page; its Page_Load does nothing, so the markup alone renders.
 */
using System;
using System.Web.UI;
using Pos.Shared;
using static Oblelor.TranslationRegister;

namespace WebSite.ErrorPages
{
    public partial class Oups : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
