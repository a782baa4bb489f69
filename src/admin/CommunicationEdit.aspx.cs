/*
 * Passes the raw id query value to the page script as _idCommunication. It also passes the
 * communication for that id as _communication, reading the id as a CommunicationType, 0 when
 * missing or non-numeric.
 */
using Pos.Shared;
using System;
using System.Web.UI;

namespace WebSite.Admin
{
    public class CommunicationEdit : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            UtilWeb.RegisterJavascriptVariable(this, "_idCommunication", Request.QueryString["id"]);
            var idType = (CommunicationType)Util.StrToInt(Request.QueryString["id"], 0);
            UtilWeb.RegisterJavascriptVariable(this, "_communication", Communication.Select(idType));
        }
    }
}
