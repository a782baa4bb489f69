/*
 * Stores work items in the ScheduleItems table and runs the due ones through handlers registered
 * by action name. AddWorkItem inserts a row with Done = 0. Start sets a timer that calls
 * RunDueItems at once and then every 30 seconds. RunDueItems reads the due rows, marks each one
 * done and then calls its handler, so a handler must be registered before its items come due.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using WebSite;

namespace Oblelor
{
    /// <summary>
    /// Runs the work items of the table ScheduleItems once their date is reached, each through the
    /// handler registered for its action; an item runs once, whatever its result.
    /// </summary>
    public class Scheduler
    {
        /// <summary>
        /// Action names match without regard to case, and registering a name again replaces its
        /// handler.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<ScheduleItem>> _handlers = new ConcurrentDictionary<string, Action<ScheduleItem>>(StringComparer.OrdinalIgnoreCase);
        private Timer _timer;
        private int _running;

        public void Register(string action, Action<ScheduleItem> handler) => _handlers[action] = handler;

        public void AddWorkItem(ScheduleItem item)
        {
            // SCOPE_IDENTITY gives the new row's id, which is written back on the passed item; a
            // null Data is stored as DBNull.
            item.Id = Convert.ToInt32(Sql.ExectScalar("insert into ScheduleItems (Date, Action, Data, Done) values (@date, @action, @data, 0); select SCOPE_IDENTITY()",
                new SqlParameter("@date", item.Date), new SqlParameter("@action", item.Action), new SqlParameter("@data", (object)item.Data ?? DBNull.Value)));
        }

        public bool HasPending(string action) =>
            Sql.DbNullToInt(Sql.ExectScalar("select count(*) from ScheduleItems where Done = 0 and Action = @action", new SqlParameter("@action", action))) > 0;

        public void Start() => _timer = _timer ?? new Timer(_ => RunDueItems(), null, TimeSpan.Zero, TimeSpan.FromSeconds(30));

        /// <summary>Runs the items that are due; returns how many ran.</summary>
        public int RunDueItems()
        {
            // A tick that arrives while a run is still going returns 0 at once; the finally block
            // clears the flag.
            if (Interlocked.Exchange(ref _running, 1) == 1)
            {
                return 0;
            }
            try
            {
                var due = new List<ScheduleItem>();
                // All due rows, oldest date first, are read into the list, and the reader and
                // connection are disposed before any item is handled.
                using (var conn = Sql.GetConnection())
                using (var reader = Sql.CreateCommand(conn, "select Id, Date, Action, Data from ScheduleItems where Done = 0 and Date <= @now order by Date",
                    new SqlParameter("@now", DateTime.Now)).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        due.Add(new ScheduleItem(reader.GetDateTime(1), reader.GetString(2), Sql.DbNullToString(reader[3], null)) { Id = reader.GetInt32(0) });
                    }
                }
                foreach (var item in due)
                {
                    // The item is marked done before its handler runs, so an item whose handler
                    // throws or is missing is logged and never retried. If this update fails, the
                    // outer catch ends the run and the later items wait for the next tick.
                    Sql.ExectSql("update ScheduleItems set Done = 1 where Id = @id", new[] { new SqlParameter("@id", item.Id) });
                    try
                    {
                        if (!_handlers.TryGetValue(item.Action, out var handler))
                        {
                            throw new OblelorException("No handler for " + item.Action);
                        }
                        handler(item);
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog.Log($"Scheduler: {item.Action} {item.Data}", ex);
                    }
                }
                return due.Count;
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Scheduler", ex);
                return 0;
            }
            finally
            {
                _running = 0;
            }
        }
    }
}
