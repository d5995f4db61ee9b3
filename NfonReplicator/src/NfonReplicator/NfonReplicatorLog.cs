/*
 * Keeps the most recent error message for GetLastError and writes exceptions to
 * System.Diagnostics.Trace and NLog. Error only records the message and writes nothing to either
 * log.
 */
using System;

namespace NfonReplicator
{
    static class NfonReplicatorLog
    {
        private static NLog.Logger NLogger = NLog.LogManager.GetCurrentClassLogger();

        internal static String LastError { get; set; } = string.Empty;

        internal static void Trace(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.Message);
            System.Diagnostics.Trace.WriteLine(ex.InnerException);
            NLogger.Trace(ex);
            // Stores an empty string instead of null.
            LastError = ex.Message ?? "";
        }

        internal static void Trace(string sMsg, Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(sMsg, ex.Message);
            NLogger.Trace(ex, sMsg);
            // Produces "message: exception text", for example "Load: timeout".
            LastError = (sMsg + ": ") + ex.Message;
        }

        internal static void Error(string sMsg)
        {
            LastError = sMsg;
        }
    }
}
