/*
 * Declares the COM contract that a contact source implements and the result codes it returns. A
 * caller opens a source from two strings, walks its contacts with GetContactFirst and then
 * repeated GetContactNext calls (or by index with GetContactAt), and closes it. Most methods
 * report their outcome as an E_RESULT_CODES value, and GetLastError supplies the message text for
 * a failure.
 */
using System;
using System.Runtime.InteropServices;
namespace CyviTor
{
   
    /// <summary>
    /// Dual interface marked as an embedded interop type, so it is matched to the COM interface by
    /// its GUID and the DispIds below.
    /// </summary>
    [ComImport, Guid("70A58638-AEF1-4570-9E05-7BF47773C6BA"), 
     InterfaceType(ComInterfaceType.InterfaceIsDual), TypeIdentifier]
    public interface IContactSrv
    {
          [DispId(1610743808)]
          E_RESULT_CODES OpenSourceDatabase(
			[In, MarshalAs(UnmanagedType.BStr)]String bstrElementName, 
			[In, MarshalAs(UnmanagedType.BStr)]String bstrFilterExpression
		) ;

          [DispId(1610743809)]
          E_RESULT_CODES CloseSourceDatabase() ;

          /// <summary>
          /// Starts an enumeration; GetContactNext continues from the contact this returns.
          /// </summary>
          [DispId(1610743810)]
          E_RESULT_CODES GetContactFirst(
			[MarshalAs(UnmanagedType.Interface)]out IECOMContact ppContact
		) ;

          [DispId(1610743811)]
          E_RESULT_CODES GetContactNext(
			[MarshalAs(UnmanagedType.Interface)]out IECOMContact ppContact
		) ;

          [DispId(1610743812)]
          E_RESULT_CODES GetContactAt(
			[In]int nIndex, 
			[MarshalAs(UnmanagedType.Interface)]out IECOMContact ppContact
		) ;


          [DispId(1610743813)]
          void GetLastError(
			[MarshalAs(UnmanagedType.BStr)]out String strError
		) ;


          [DispId(1610743814)]
          void RegisterProgressCallback(
			[In, MarshalAs(UnmanagedType.IUnknown)]object pCallBack
		) ;


    }


    /// <summary>
    /// Result codes shared by the contact-source methods; eOK is zero and every failure value is
    /// negative.
    /// </summary>
    [Guid("5428D110-9987-4CE8-B03A-8DBC3A91B29E")]
    [TypeIdentifier("830A4A89-816B-42B4-AA83-7E6ED62A2C02", "CyviTor.E_RESULT_CODES")]
    public enum E_RESULT_CODES 
    {
        eOK = 0x0000,
        eFALSE = -2147467259,
        eFAILED = -1,
        eWAITTIMEOUT = -2,
        eFILENOTEXISTS = -3,
        eINDEXOUTOFRANGE = -3,
    }


}
