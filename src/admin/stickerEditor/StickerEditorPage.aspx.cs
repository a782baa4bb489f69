/*
 * Prepares the sticker editor page. It disables response caching, adds the editor stylesheet, and
 * registers as JavaScript variables the attributes in display order, the stickers by name, the
 * default sticker id, the groups, the bulk units and a filtered tax list. It also adds three field
 * translations.
 */
using Oblelor;
using Oblelor.Database;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebSite.Admin.StickerEditor
{
    public partial class StickerEditorPage : System.Web.UI.Page
    {
        readonly IDatabase _db = GlobalDb.DefaultNotNull;

        protected string StickerEditorJs { get { return UtilWeb.JsInclude(this, "StickerEditor.js"); } }

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetNoStore();
            UtilWeb.AddCss(this, "/admin/stickerEditor/sticker.min.css");

            UtilWeb.RegisterJavascriptVariable(this, "_attribs", _db.Attributs.Find().OrderBy(a => a.DisplayOrder));
            UtilWeb.RegisterJavascriptVariable(this, "_stickers", _db.Stickers.Find().OrderBy(a => a.Name));
            UtilWeb.RegisterJavascriptVariable(this, "_IdStickerDefault", Settings.Current.IdStickerDefault);
            UtilWeb.RegisterJavascriptVariable(this, "_groups", _db.Groups.Find().Select(g => new h<int, string>(g.Id, g.Name)));
            var bulkUnits = new List<BulkUnitInfo>();
            // Each bulk unit is sent with its integer value as Id and a lowercase label. Unknown
            // becomes "original", Quantity becomes "unité", and the rest use their enum name.
            foreach (BulkUnit bulkUnit in Enum.GetValues(typeof(BulkUnit)))
            {
                var name = bulkUnit.ToString();
                if (bulkUnit == BulkUnit.Unknown)
                    name = "original";
                else if (bulkUnit == BulkUnit.Quantity)
                    name = "unité";
                bulkUnits.Add(new BulkUnitInfo { Id = (int)bulkUnit, Name = name.ToLower() });
            }

            UtilWeb.RegisterJavascriptVariable(this, "_bulkUnitInfos", bulkUnits);
            // Only taxes with a blank Match, or with tax code S or G, are offered.
            UtilWeb.RegisterJavascriptVariable(this, "_taxes", Pos.Shared.Tax.Find().Where(t => string.IsNullOrWhiteSpace(t.Match) || t.TaxCode == 'S' || t.TaxCode == 'G'));

            Translation.AddToPage(this, "TextField1");
            Translation.AddToPage(this, "TextField2");
            Translation.AddToPage(this, "TextField3");
        }

        /// <summary>
        /// Id and name pair serialized into _bulkUnitInfos.
        /// </summary>
        public class BulkUnitInfo
        {
            public int Id;
            public string Name;
        }
    }
}
