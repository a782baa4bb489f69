using System;
using System.Collections.Generic;
using System.Linq;
using Pos.Shared;

namespace WebSite.Admin
{
    /// <summary>What the audit looks at: ?id=&lt;idProduct&gt; shows the product's history, ?fix=&lt;idProduct&gt; repairs it, in the stores that the employee sees.</summary>
    public partial class InventoryProblems
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var idFix = Util.StrToInt(Request.QueryString["fix"], 0);
            var idProduct = idFix != 0 ? idFix : Util.StrToInt(Request.QueryString["id"], 0);
            _fix = idFix != 0;
            _idProducts = idProduct == 0 ? null : new HashSet<int> { idProduct };
            _idStoresFilter = new HashSet<int>(DatabaseInterface.StoresWithAccess.Select(s => s.Id));
        }
    }
}
