using Newtonsoft.Json;

namespace Oblelor.Modules.Probance
{
    /// <summary>Settings of the Probance marketing module (private setting ProbanceSettings, in JSON).</summary>
    public class ProbanceSettings
    {
        public ProbanceSettings(ISettings settings)
        {
            JsonConvert.PopulateObject(settings.Get("_ProbanceSettings") ?? "{}", this);
        }

        public bool Enable { get; set; }
    }
}
