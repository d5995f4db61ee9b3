using CyviTor;
using System;
using System.Runtime.InteropServices;

namespace MeltaRen
{
    /// <summary>
    /// ConfigCallback can be implemented by Integration via Query Utility Extension Interface
    /// It is only for a *.exe integration like when button 'Test Params' is used. Not needed.
    /// </summary>
    [ComVisible(true)]
    [Guid("AE055340-38DD-11D1-B07E-BB1146524645")]
    public interface WelroRiaContactConfig
    {
        bool GetDefaultMapping(Int32 idxFieldMeta, out string nameFieldVWC);
        bool GetDefaultMapping(string nameFieldMeta, out string nameFieldVWC);
        [ComVisible(true)]
        bool OpenSourceDatabaseConfig(string bstrElementName, string bstrFilterExpression); // opens in 'read-mode'
        [ComVisible(true)]
        bool CloseSourceDatabaseConfig();
    }

    enum eOperation {
        eOpen = 0,
        eFirst,
        eNext,
        eNextInternal,
        eSkip,
        eClose
    }

    // see interface specification for look&feel
    // OpenSourceDatabase and reading the culture property is app specific and cannot be handled uniformily.
    // the idea here is exceptions are catched and logged by WelroRiaLog, but still results in behavior regarding the specifications.
}
