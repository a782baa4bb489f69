/*
 * Keeps a nightly export running on the scheduler. The constructor registers Export and queues a
 * first run now unless one is pending. Each run writes the file and then queues the next one.
 */
using System;
using System.IO;
using System.Linq;
using Pos.Shared;

namespace Oblelor.Modules.Probance
{
    /// <summary>
    /// While the Probance module is enabled, writes the product catalogue every night to
    /// App_Data\Probance\produits.csv, the file that Probance collects (work items ProbanceExport).
    /// </summary>
    public class ProbanceScheduling
    {
        public const string Action = "ProbanceExport";
        private readonly Scheduler _scheduler;
        private readonly ISettings _settings;

        public ProbanceScheduling(Scheduler scheduler, ISettings settings)
        {
            _scheduler = scheduler;
            _settings = settings;
            scheduler.Register(Action, Export);
            // Checking HasPending avoids starting a second chain of runs when one is already
            // queued.
            if (new ProbanceSettings(settings).Enable && !scheduler.HasPending(Action))
            {
                scheduler.AddWorkItem(new ScheduleItem(DateTime.Now, Action, null));
            }
        }

        private void Export(ScheduleItem item)
        {
            // When the module is disabled, the run returns without queuing another, so the chain
            // stops until a later construction finds it enabled.
            if (!new ProbanceSettings(_settings).Enable)
            {
                return;
            }
            var folder = Path.Combine(Util.LocalFolder, "Probance");
            Directory.CreateDirectory(folder);
            // Products hidden from the website are left out, and prices use the invariant culture,
            // so 12.5 is written with a dot.
            var lines = GlobalDb.DefaultNotNull.Products.Find().Where(p => !p.NotDisplayWebSite)
                .Select(p => string.Join(";", p.Id, Csv(p.Code), Csv(p.TitleFr), Csv(p.TitleEn), p.Price.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            File.WriteAllLines(Path.Combine(folder, "produits.csv"), new[] { "id;code;titre_fr;titre_en;prix" }.Concat(lines));
            // The next run is set for 2:00 the day after, whatever time this run took place.
            _scheduler.AddWorkItem(new ScheduleItem(DateTime.Today.AddDays(1).AddHours(2), Action, null));
        }

        /// <summary>
        /// Quotes every text field and doubles any inner quote, so a"b becomes "a""b".
        /// </summary>
        private static string Csv(string text) => "\"" + (text ?? "").Replace("\"", "\"\"") + "\"";
    }
}
