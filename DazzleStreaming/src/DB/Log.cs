using System.Diagnostics;

namespace Dazzle.DB
{
    /// <summary>
    /// Messages for the administrator's event log, written to System.Diagnostics.Trace under
    /// "EventLog". The format is applied only when arguments are given.
    /// </summary>
    public static class Log
    {
        public static void Write(EventLogEntryType type, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            System.Diagnostics.Trace.WriteLine(type + ": " + message, "EventLog");
        }
    }
}
