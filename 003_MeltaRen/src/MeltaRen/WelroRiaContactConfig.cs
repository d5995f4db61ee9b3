using System;

namespace MeltaRen
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface WelroRiaContactConfig
    {
        bool GetDefaultMapping(Int32 idxFieldMeta, out string nameFieldVWC);
        bool GetDefaultMapping(string nameFieldMeta, out string nameFieldVWC);
        bool OpenSourceDatabaseConfig(string bstrElementName, string bstrFilterExpression);
        bool CloseSourceDatabaseConfig();
    }

    enum eOperation {
        eOpen = 0,
        eFirst,
        eNext,
        eClose
    }
}
