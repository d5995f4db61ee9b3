using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CyviTor
{
    ///////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Result codes for use as return value of interface functions IContactSrv and IECOMContact.
    /// </summary>
    [Guid("5428D110-9987-4CE8-B03A-8DBC3A91B29E")]
    [TypeIdentifier("830A4A89-816B-42B4-AA83-7E6ED62A2C02", "CyviTor.E_RESULT_CODES")]
    public enum E_RESULT_CODES
    {
        /// <summary>Operation successful.</summary>
        eOK = 0,
        /// <summary>Obtained result not as expected.</summary>
        eFALSE = -2147467259,
        /// <summary>Operation failed.</summary>
        eFAILED = -1,
        /// <summary>Operation timed out.</summary>
        eWAITTIMEOUT = -2,
        /// <summary>Specified file does not exist.</summary>
        eFILENOTEXISTS = -3,
        /// <summary>Given index out of range.</summary>
        eINDEXOUTOFRANGE = -3
    }

    /// <summary>
    /// Interface to contact server providing methods for searching and retrieving
    /// contacts from phone book database.
    /// </summary>
    /// <example>
    /// <para>When implementing this in scripting environment named ‘Jallavik.SampleServer’ like shown below, before using it 
    /// additional steps needs to be done:</para>
    /// <c>Dim pContactServer : Set pContactServer = WScript.CreateObject("Jallavik.SampleServer")</c>
    /// <list type="number">
    ///   <item><term>RegisterProgressCallback(Me) – register scripting object as progress callback to receive progress streams during import operation.</term>
    ///   </item>
    ///   <item><term>OpenSourceDatabase(stringbstrElementName = "iPoint", stringbstrFilterExpression = "someFilter") – specify phone book to be imported.</term>
    ///   </item>
    /// </list>
    /// </example>
    [Guid("70A58638-AEF1-4570-9E05-7BF47773C6BA")]
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface IContactSrv
    {
        /// <summary>Opens phone book database.</summary>
        /// <param name="bstrElementName">Element name specified by integration through its properties in IPsConfig.xml.</param>
        /// <param name="bstrFilterExpression">Currently not used.</param>
        /// <returns>
        /// E_RESULT_CODES with one of the following values:<para/>
        /// E_RESULT_CODES.eOK – phone book successfully opened for reading.<para/>
        /// E_RESULT_CODES.eFALSE – phone book could not be opened.<para/>
        /// E_RESULT_CODES.eFAILED – operation failed.
        /// </returns>
        [DispId(0x60030000)]
        E_RESULT_CODES OpenSourceDatabase([In][MarshalAs(UnmanagedType.BStr)] string bstrElementName, [In][MarshalAs(UnmanagedType.BStr)] string bstrFilterExpression);
        //
        // Zusammenfassung:
        //     Closes phone book database.
        //
        // Rückgabewerte:
        //     E_RESULT_CODES with one of the following values:
        //     E_RESULT_CODES.eOK – No error.
        //     E_RESULT_CODES.eFALSE –
        //     E_RESULT_CODES.eFAILED –
        [DispId(0x60030001)]
        E_RESULT_CODES CloseSourceDatabase();
        //
        // Zusammenfassung:
        //     Retrieves first contact in phone book database.
        //
        // Parameter:
        //   ppContact:
        //     Contact instance retrieved from database.
        //
        // Rückgabewerte:
        //     E_RESULT_CODES with one of the following values:
        //     E_RESULT_CODES.eOK – successfully retrieved first contact from database.
        //     E_RESULT_CODES.eFALSE – phone book database was empty.
        //     E_RESULT_CODES.eFAILED – operation failed.
        [DispId(0x60030002)]
        E_RESULT_CODES GetContactFirst([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        //
        // Zusammenfassung:
        //     Retrieves next contact from phone book database.
        //
        // Parameter:
        //   ppContact:
        //     Contact instance retrieved from database.
        //
        // Rückgabewerte:
        //     E_RESULT_CODES with one of the following values:
        //     E_RESULT_CODES.eOK – successfully retrieved next contact from database.
        //     E_RESULT_CODES.eFALSE – retrieved the last contact from database.
        //     E_RESULT_CODES.eFAILED – operation failed.
        [DispId(0x60030003)]
        E_RESULT_CODES GetContactNext([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        //
        // Zusammenfassung:
        //     Retrieves an instance of IECOMContact from phone book database, specified by
        //     its index.
        //
        // Parameter:
        //   nIndex:
        //     Index of specific contact in database.
        //
        //   ppContact:
        //     Contact instance retrieved from database.
        //
        // Rückgabewerte:
        //     E_RESULT_CODES with one of the following values:
        //     E_RESULT_CODES.eOK – successfully retrieved an instance IECOMContact with specific
        //     index from database.
        //     E_RESULT_CODES.eFALSE – could not retrieve the contact with specific index
        //     from database.
        //     E_RESULT_CODES.eINDEXOUTOFRANGE – specified index was out of range.
        //     E_RESULT_CODES.eFAILED – operation failed.
        [DispId(0x60030004)]
        E_RESULT_CODES GetContactAt([In] int nIndex, [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        //
        // Zusammenfassung:
        //     Retrieves detailed information for last error at contact server database access.
        //
        // Parameter:
        //   strError:
        //     Information about last error occurred at contact server database access.
        [DispId(0x60030005)]
        void GetLastError([MarshalAs(UnmanagedType.BStr)] out string strError);
        //
        // Zusammenfassung:
        //     Registers a progress callback object.
        //
        // Parameter:
        //   pCallBack:
        //     Instance of progress callback object.
        [DispId(0x60030006)]
        void RegisterProgressCallback([In][MarshalAs(UnmanagedType.IUnknown)] object pCallBack);
    }
}
