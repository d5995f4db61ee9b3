/*
 * Sends errors and exceptions to both the .NET trace output and NLog, and keeps the last error
 * message for GetLastError.
 */
using Microsoft.VisualBasic.FileIO;
using System.Diagnostics;
using System;
using NLog;

namespace MeltaRen
{
    static class WelroRiaLog
    {
        internal static Logger NLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by EMissingPath and Trace; MalformattedLine leaves it unchanged.
        /// </summary>
        internal static string LastError { get; set; }
        internal static void EMissingPath(string sPath)
        {
            string msgError = $"File or Folder '{sPath}' does not exists!";
            LastError = msgError;
            NLogger.Error(msgError);
        }
        internal static void Trace(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.Message);
            NLogger.Trace(ex);
            LastError = ex.Message;
        }
        internal static void MalformattedLine(MalformedLineException ex)
        {
            System.Diagnostics.Trace.WriteLine($"{ex.LineNumber}: {ex.Message}");
            NLogger.Trace(ex);
        }
    }
}
