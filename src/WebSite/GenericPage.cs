using System.Collections.Generic;
using System.Web.Routing;
using Oblelor;
using Oblelor.Database;

namespace WebSite
{
    /// <summary>A page of the site written in the admin area, at its own path in each language (table GenericPages).</summary>
    public class GenericPage : StandardObject
    {
        private static readonly DatabaseWithNotification<GenericPage> _table = new DatabaseWithNotification<GenericPage>("GenericPages", null);

        public Bilingual Path { get; set; } = new Bilingual();
        public Bilingual Title { get; set; } = new Bilingual();
        public Bilingual Content { get; set; } = new Bilingual();
        public Bilingual MetaDescription { get; set; } = new Bilingual();
        public Bilingual MetaKeywords { get; set; } = new Bilingual();
        public bool Visible { get; set; }
        /// <summary>Deleted; undelete (admin/api/deleted-object-undelete) clears it.</summary>
        public bool Delete { get; set; }

        public static List<GenericPage> FindAll() => _table.Find();

        public static GenericPage Select(int id) => _table.Get(id);

        public void Save() => _table.Upsert(this);

        /// <summary>Routes the page's path of each language to that language's generic.aspx, with the page's id.</summary>
        public void RegisterRoute()
        {
            foreach (var lang in new[] { "fr", "en" })
            {
                var path = Path[lang]?.Trim('/');
                if (!string.IsNullOrWhiteSpace(path))
                {
                    RouteTable.Routes.MapPageRoute($"generic-{Id}-{lang}", path, $"~/{lang}/generic.aspx", false,
                        new RouteValueDictionary { { "id", Id } });
                }
            }
        }
    }
}
