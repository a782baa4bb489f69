using System;

namespace Oblelor
{
    /// <summary>A work item of the scheduler: an action to run at a date, with its data (table ScheduleItems).</summary>
    public class ScheduleItem
    {
        public ScheduleItem(DateTime date, string action, string data)
        {
            Date = date;
            Action = action;
            Data = data;
        }

        public int Id { get; set; }
        public DateTime Date { get; }
        public string Action { get; }
        public string Data { get; }
    }
}
