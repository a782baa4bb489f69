using System;
using Newtonsoft.Json;

namespace Oblelor
{
    /// <summary>A period an employee worked at a store (table Punchs): as punched, and as corrected by a manager.</summary>
    public class Punch : StandardObject
    {
        public int IdEmployee { get; set; }
        public int IdStore { get; set; }
        /// <summary>The employee's name when punched.</summary>
        public string Name { get; set; }
        public DateTime TimePunchIn { get; set; }
        public DateTime TimePunchOut { get; set; }
        public DateTime? TimePunchInCorrected { get; set; }
        public DateTime? TimePunchOutCorrected { get; set; }
        public bool Approved { get; set; }
        public bool Cancel { get; set; }
        public bool IsAdminTask { get; set; }
        public string Notes { get; set; }

        [JsonIgnore]
        public DateTime TimePunchInEffective => TimePunchInCorrected ?? TimePunchIn;

        [JsonIgnore]
        public DateTime TimePunchOutEffective => TimePunchOutCorrected ?? TimePunchOut;

        [JsonIgnore]
        public DateTime Date => TimePunchInEffective.Date;

        [JsonIgnore]
        public TimeSpan TimeWorked => Cancel ? TimeSpan.Zero : TimePunchOutEffective - TimePunchInEffective;

        /// <summary>A punch as punched (not corrected, cancelled nor an admin task) may be joined to the next.</summary>
        [JsonIgnore]
        public bool CanBeMerge => !Cancel && !IsAdminTask && TimePunchInCorrected == null && TimePunchOutCorrected == null;
    }
}
