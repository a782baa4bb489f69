using System;
using System.Data.SqlClient;
using System.Linq;
using Oblelor.Database;
using WebSite;

namespace Oblelor
{
    /// <summary>A message between employees, left on the point of sale (table messages).</summary>
    public class MessageEmployee : StandardObject
    {
        public int IdEmployee { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;

        private static readonly DatabaseWithNotification<MessageEmployee> _table = new DatabaseWithNotification<MessageEmployee>("messages", null);

        /// <summary>Deletes the messages left more than three months ago; returns how many.</summary>
        public static int DeleteOld()
        {
            var old = _table.Find().Where(m => m.Date < DateTime.Now.AddMonths(-3)).ToList();
            old.ForEach(m => _table.Delete(m.Id));
            return old.Count;
        }
    }
}
