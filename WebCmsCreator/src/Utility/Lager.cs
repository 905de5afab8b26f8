using System;
using System.Collections.Generic;
using System.Linq;

namespace Utility
{
    public enum LagerLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The log: every message is counted by its level, and printed to the console when
    /// logToConsole is set.
    /// </summary>
    public static class Lager
    {
        public const string LOGFORMAT_MESSAGEONLY = "{2}";

        public static bool logToConsole = true;
        public static bool logToFile = false;

        /// <summary>
        /// Console format: {0} is the time, {1} the level, {2} the message.
        /// </summary>
        public static string ConsoleLogFormat { get; set; } = "{0:yyyy-MM-dd HH:mm:ss} {1} {2}";

        static readonly Dictionary<LagerLevel, int> counts = new Dictionary<LagerLevel, int>();

        public static void Write(LagerLevel level, string message)
        {
            counts[level] = GetCount(level) + 1;

            if (logToConsole)
                Console.WriteLine(string.Format(ConsoleLogFormat, DateTime.Now, level, message));
        }

        public static int GetCount(LagerLevel level)
        {
            int count;
            return counts.TryGetValue(level, out count) ? count : 0;
        }

        public static string GetCountSummary()
        {
            var levels = Enum.GetValues(typeof(LagerLevel)).Cast<LagerLevel>();
            return string.Join(", ", levels.Select(level => $"{level}: {GetCount(level)}"));
        }
    }
}
