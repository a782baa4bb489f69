/*
 * Transport settings page. It serializes into client script variables a flattened category tree,
 * the customer groups as id/name pairs, the transport schedules, and a flag telling whether any
 * drop locations exist.
 */
using System;
using System.Collections.Generic;
using Pos.Shared;
using System.Linq;
using Pos.Resources;
using Oblelor;

namespace WebSite.Admin.config
{
    public class Transport : AdminPage
    {
        class MiniCat
        {
            public int Id;
            public string Title;
        }
        List<MiniCat> _lstCategory;

        protected void Page_Load(object sender, EventArgs e)
        {
            _lstCategory = new List<MiniCat>();
            // The list is recreated on every load before AddCategory fills it, because the
            // recursion appends to this field.
            AddCategory(Db.Categories.GetRoot(), 0);

            UtilWeb.RegisterJavascriptVariable(this, "_categories", _lstCategory);
            UtilWeb.RegisterJavascriptVariable(this, "_groups", Db.Groups.Find().Select(g => new h<int, string>(g.Id, g.Name)));
            UtilWeb.RegisterJavascriptVariable(this, "_transportSchedules", TransportSchedule.Find());

            UtilWeb.RegisterJavascriptVariable(this, "_hasDropLocations", Settings.Current.DropLocations != null && Settings.Current.DropLocations.Length > 0);
        }

        void AddCategory(Category cat, int level)
        {
            if (cat == null)
                return;

            _lstCategory.Add(new MiniCat() { Id = cat.Id, Title = cat.Title });
            // The root is level 0, and children are followed only while the level is below 3. So
            // the root, its children, grandchildren and great-grandchildren are listed, and
            // nothing deeper. The list is depth-first, with each parent before its children.
            if (level < 3)
            {
                foreach (var child in cat.GetChildren(false))
                {
                    AddCategory(child, level + 1);
                }
            }
        }
    }
}
