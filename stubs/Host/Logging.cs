// Stands in for the host program's logging (Talnelio.Common.Logging): writes each line to standard error.
using System;
using System.Linq;

namespace Talnelio.Common.Logging
{
    /// <summary>Log levels; the other spellings the callers use are aliases of the same value.</summary>
    public enum LogLevel
    {
        ALL = 0,
        Trace = 1, TRACE = Trace, Verbose = Trace, Detailed = Trace,
        Debug = 2, DEBUG = Debug,
        Info = 3, INFO = Info, Information = Info,
        SUCCESS = 4,
        Warn = 5, WARN = Warn, Warning = Warn,
        Error = 6, ERROR = Error
    }

    public static class Log
    {
        private const LogLevel MinimumLevel = LogLevel.Info;

        public static void WriteLine(LogLevel level, string logName, string format, params object[] args) =>
            Write(level, logName, format, args);

        public static void WriteLine(LogLevel level, string logName, string message, Exception exception) =>
            Write(level, logName, message, new object[] { exception });

        public static void WriteLine(LogLevel level, object source, string format, params object[] args) =>
            Write(level, source, format, args);

        public static void WriteLine(object source, string format, params object[] args) =>
            Write(LogLevel.Info, source, format, args);

        public static void WriteLine(LogLevel level, string message) => Write(level, null, message, null);

        public static void WriteLine(LogLevel level, string message, Exception e) =>
            Write(level, null, message, new object[] { e });

        public static void DebugWrite(string message) => Write(LogLevel.Debug, null, message, null);

        public static void DebugWrite(object source, string format, params object[] args) =>
            Write(LogLevel.Debug, source, format, args);

        public static void DebugWrite(object source, Exception e, string format, params object[] args) =>
            Write(LogLevel.Debug, source, format, (args ?? new object[0]).Concat(new object[] { e }).ToArray());

        private static void Write(LogLevel level, object source, string format, object[] args)
        {
            if (level < MinimumLevel)
            {
                return;
            }

            Exception exception = null;
            if (args != null && args.Length > 0 && args[args.Length - 1] is Exception e)
            {
                exception = e;
                args = args.Take(args.Length - 1).ToArray();
            }

            string message = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(format, args);
                }
                catch (FormatException)
                {
                    message = format + " " + string.Join(", ", args);
                }
            }

            string name = source as string ?? source?.GetType().Name ?? string.Empty;
            Console.Error.WriteLine($"{level}\t{name}\t{message}{(exception == null ? "" : "\t" + exception)}");
        }
    }
}
