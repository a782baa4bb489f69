using System.Web;

namespace Oblelor
{
    /// <summary>How the site runs.</summary>
    public class RuntimeConfiguration
    {
        /// <summary>Web.config's compilation is in debug mode.</summary>
        public bool IsDebug => HttpContext.Current?.IsDebuggingEnabled == true;
    }
}
