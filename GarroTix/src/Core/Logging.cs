using System;

namespace GarroTix.Core
{
    /// <summary>
    /// Severity of a log line. Names that mean the same level share one value.
    /// </summary>
    public enum LogLevel
    {
        Debug = 0,
        DEBUG = Debug,
        Info = 1,
        Notice = 2,
        WARN = 3,
        DEBUG_ERROR = 4,
        Bug = 4,
        Error = 5,
        ERROR = Error,
        Fatal = 6
    }

    /// <summary>
    /// Writes log lines to the console; lines below Notice (the loaders' Info chatter) are left out.
    /// </summary>
    public static class Logging
    {
        public static void Log(LogLevel level, string message)
        {
            if (level < LogLevel.Notice)
                return;
            Console.Error.WriteLine("[" + level + "] " + message);
        }

        public static void Log(string message)
        {
            Log(LogLevel.Info, message);
        }
    }
}
