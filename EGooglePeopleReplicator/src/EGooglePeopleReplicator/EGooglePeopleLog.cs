/*
 * Reports exceptions to the trace output and to NLog and stores a message in LastError, which
 * EGooglePeopleServer.GetLastError hands to its caller.
 */
using System;
using System.Diagnostics;
using NLog;

namespace EGooglePeopleReplicator
{
    static class EGooglePeopleLog
    {
        internal static string LastError { get; set; }

        internal static void Trace(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.Message);
            System.Diagnostics.Trace.WriteLine(ex.InnerException);
            NLogger.Trace(ex);
            LastError = ex.Message ?? "";
            // Both overloads rethrow, so a catch block that calls Trace does not end the exception
            // there.
            throw ex;
        }
        internal static void Trace(String sMsg, Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(sMsg, ex.Message);
            NLogger.Trace(ex, sMsg);
            LastError = sMsg + ": " + ex.Message;
            throw ex;
        }

        static internal Logger NLogger = LogManager.GetCurrentClassLogger();
    }
}
