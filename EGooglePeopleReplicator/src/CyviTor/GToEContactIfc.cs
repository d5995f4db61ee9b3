using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CyviTor
{
    /// <summary>
    /// Generic return codes used by all interfaces
    /// There are also E_HRESULT codes for COM interfaces
    /// </summary>
    [Guid("5428D110-9987-4CE8-B03A-8DBC3A91B29E")]
    public enum E_RESULT_CODES
    {
        eOK = 0,                    /// <summary>operation succeeded</summary>
        eFALSE = unchecked((int)0x80004005),           /// <summary>operation failed E_FAIL</summary>
        eFAILED = -1,               /// <summary>operation failed no message</summary>
        eWAITTIMEOUT = -2,          /// <summary>operation waiting timed out</summary>
        eFILENOTEXISTS = -3,        /// <summary>the referenced contact file object is missing</summary>
        eINDEXOUTOFRANGE = -3,      /// <summary>the array index should be >= 0</summary>
    }

    /// <summary>
    /// interface IContactSrv
    /// </summary>
    [ComImport]
    [Guid("70A58638-AEF1-4570-9E05-7BF47773C6BA")]
    public interface IContactSrv
    {
        /// <summary>
        /// Opens the contact source database folder with the given name includiung
        /// an optional filter expression. The top level folders should be sub-folders like:
        ///     MIValidCompanies - containing valid Master Index Company Contacts
        ///     MIValidPersons   - containing valid Master Index Person Contacts
        ///     MIUpdateCandidates- containing update candidates of the Master Index Person Contacts
        ///     OwnDataCandidates - containing the update candidates in the Masteer Index of the Owners own contact
        ///     MIValidOwner - containing the current version of the Masteer Index of the Owners own contact
        ///     MIBlackList - containing invalid contacts which will not be imported
        ///  Note: For Own Two filters should be used
        /// 
        /// </summary>
        /// <param name="bstrElementName"></param>
        /// <param name="bstrFilterExpression"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020000)]
        E_RESULT_CODES OpenSourceDatabase([MarshalAs(UnmanagedType.BStr), In] string bstrElementName, [MarshalAs(UnmanagedType.BStr), In] string bstrFilterExpression);

        /// <summary>
        /// Closes the opened Contact Object folder
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020001)]
        E_RESULT_CODES CloseSourceDatabase();

        /// <summary>
        /// returns the first contact from a valid opened contact object folder
        /// </summary>
        /// <param name="ppContact"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020002)]
        E_RESULT_CODES GetContactFirst([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        /// <summary>
        /// returns the next contact from a valid opened contact folder
        /// </summary>
        /// <param name="ppContact"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020003)]
        E_RESULT_CODES GetContactNext([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        /// <summary>
        /// allows to access the contact at a specific postion
        /// </summary>
        /// <param name="nIndex"></param>
        /// <param name="ppContact"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020004)]
        E_RESULT_CODES GetContactAt([In] int nIndex, [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        /// <summary>
        /// returns teh last error in form of a message string
        /// allows to query more details in case that another method returns a error
        /// </summary>
        /// <param name="strError"></param>
        [DispId(0x60020005)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetLastError([MarshalAs(UnmanagedType.BStr)] out string strError);

        /// <summary>
        /// a cancel token must be regsitered to via this method to be able to cancel a process
        /// via this token from the calling process
        /// </summary>
        /// <param name="pCallBack"></param>
        [DispId(0x60020006)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterProgressCallback([In, MarshalAs(UnmanagedType.IUnknown)] object pCallBack);
    }
}
