/*
 * Pairs a log message with one of four kinds; ProjectXConnection and SierraChartConnection raise
 * it through their LogMessage events to report outcomes.
 */
namespace SierraStep.Helpers
{
    public enum LogEntryType
    {
        Info,
        Update,
        Success,
        Rejected
    }

    public class LogEntry
    {
        public string Message { get; set; }
        public LogEntryType Type { get; set; }

        public LogEntry(string message, LogEntryType type)
        {
            Message = message;
            Type = type;
        }
    }
}
