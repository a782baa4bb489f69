using System.Collections.Generic;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>A permanent redirection of the URLs that start with Prefix (table CustomRedirects).</summary>
    public class CustomRedirect : StandardObject
    {
        private static readonly DatabaseWithNotification<CustomRedirect> _table = new DatabaseWithNotification<CustomRedirect>("CustomRedirects", null);
        private static List<CustomRedirect> _cache;

        public string Prefix { get; set; }
        public string Redirect { get; set; }

        /// <summary>The redirections, read once from the database.</summary>
        public static List<CustomRedirect> AllCache() => _cache ?? (_cache = _table.Find());
    }
}
