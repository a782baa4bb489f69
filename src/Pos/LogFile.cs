using System;
using System.IO;
using Pos.Shared;

namespace Pos
{
    /// <summary>Appends lines to App_Data\Logs\{name}.log.</summary>
    public static class LogFile
    {
        private static readonly object _lock = new object();

        public static void Log(string name, string text, bool newLine = true, bool withDate = true, bool perDay = false)
        {
            var folder = Path.Combine(Util.LocalFolder, "Logs");
            var file = Path.Combine(folder, name + (perDay ? DateTime.Today.ToString("-yyyy-MM-dd") : "") + ".log");
            var line = (withDate ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") : "") + text + (newLine ? Environment.NewLine : "");
            lock (_lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(file, line);
            }
        }
    }
}
