using System;
using System.IO;
using Pos.Shared;

namespace Pos
{
    /// <summary>Appends lines to App_Data\Logs\{name}.log.</summary>
    public static class LogFile
    {
        private static readonly object _lock = new object();

        /// <summary>The file of the log: App_Data\Logs\{name}[-yyyy-MM-dd].log, its folder created if asked.</summary>
        public static string GetLogFilename(string name, bool perDay = false, bool createFolder = false)
        {
            var folder = Path.Combine(Util.LocalFolder, "Logs");
            if (createFolder)
            {
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, name + (perDay ? DateTime.Today.ToString("-yyyy-MM-dd") : "") + ".log");
        }

        public static void Log(string name, string text, bool newLine = true, bool withDate = true, bool perDay = false)
        {
            var line = (withDate ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") : "") + text + (newLine ? Environment.NewLine : "");
            lock (_lock)
            {
                File.AppendAllText(GetLogFilename(name, perDay, true), line);
            }
        }

        /// <summary>Appends the object in JSON.</summary>
        public static void LogJson(string name, object obj) => Log(name, Newtonsoft.Json.JsonConvert.SerializeObject(obj));

        /// <summary>Appends the object in JSON, with the date or not, in the day's file or the one file.</summary>
        public static void LogJson(string name, object obj, bool withDate, bool perDay) =>
            Log(name, Newtonsoft.Json.JsonConvert.SerializeObject(obj), true, withDate, perDay);
    }
}
