/*
 * Changes every category of the supplier type into a brand and saves each one. The changed
 * categories are returned as the JSON response of an admin handler.
 */
using System.Collections.Generic;
using Pos.Shared;
using System.Web;
using System;

namespace WebSite.Admin.onetime
{
    /// <summary>
    /// Convertit les supplier en brand
    /// </summary>
    public class ApiCopySupplierToBrand : Oblelor.Api.ApiBaseJson
    {
        public ApiCopySupplierToBrand() : base(true)
        {
        }

        public override string HandlerPath
        {
            get
            {
                return "admin/api/onetime/supplier-to-brand";
            }
        }

        public override object _ProcessRequest(HttpContext context)
        {
            var list = new List<Category>();

            foreach (var c in Db.Categories.FindByType(CategoryType.Supplier))
            {
                // Each category is saved as soon as its type changes, so a failure midway leaves
                // the earlier ones already converted.
                c.Type = CategoryType.Brand;
                c.Save();
                list.Add(c);
            }
            return list;
        }
    }
}
