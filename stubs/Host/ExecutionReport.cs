// Stands in for the host program's execution report (Talnelio.Common.ExecutionReport): keeps its entries in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.ExecutionReport
{
    /// <summary>Entry types; the other spellings the callers use are aliases of the same value.</summary>
    public enum ExecutionReportEntryType
    {
        Debug = 0,
        Information = 1,
        Warning = 2, WARNING = Warning,
        ItemWarning = 3,
        Error = 4, ERROR = Error,
        Failed = 5, FAILED = Failed, Failure = Failed, FAILED_TO_PROCESS_ITEM = Failed
    }

    public class ExecutionReportEntry
    {
        public ExecutionReportEntryType Type { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public DateTime Time { get; set; }

        public override string ToString() =>
            $"{Time:s} {Type}: {Message}{(Exception == null ? "" : " (" + Exception.Message + ")")}";
    }

    public interface IExecutionReport
    {
        IList<ExecutionReportEntry> Entries { get; }
        void AddEntry(ExecutionReportEntryType type, string message);
        void AddEntry(ExecutionReportEntryType type, string message, Exception e);
        void AddEntry(ExecutionReportEntryType type, string format, params object[] args);
    }

    public class EcmExecutionReport : IExecutionReport
    {
        private readonly List<ExecutionReportEntry> _entries = new List<ExecutionReportEntry>();

        public IList<ExecutionReportEntry> Entries
        {
            get
            {
                lock (_entries)
                {
                    return _entries.ToList();
                }
            }
        }

        public void AddEntry(ExecutionReportEntryType type, string message) => AddEntry(type, message, (Exception)null);

        /// <summary>Adds an entry whose message is the format filled with the arguments; a trailing exception is the entry's.</summary>
        public void AddEntry(ExecutionReportEntryType type, string format, params object[] args)
        {
            Exception e = args?.Length > 0 ? args[args.Length - 1] as Exception : null;
            object[] values = e == null ? args : args.Take(args.Length - 1).ToArray();
            AddEntry(type, values == null || values.Length == 0 ? format : string.Format(format, values), e);
        }

        public void AddEntry(ExecutionReportEntryType type, string message, Exception e)
        {
            lock (_entries)
            {
                _entries.Add(new ExecutionReportEntry { Type = type, Message = message, Exception = e, Time = DateTime.Now });
            }
        }

        public override string ToString() => string.Join(Environment.NewLine, Entries);
    }

    public static class ExecutionReportExtensions
    {
        public static void ERDebug(this IExecutionReport report, string message) =>
            report.AddEntry(ExecutionReportEntryType.Debug, message);
    }
}
