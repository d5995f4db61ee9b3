/*
 * Declares an imported COM collection of contacts that .NET code can enumerate, count and index
 * through dispatch IDs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CyviTor
{
    [Guid("56E96CB4-F4DD-4740-B26D-943E4D93F6B2")]
    [ComImport]
    [TypeIdentifier]
    public interface IECOMContacts : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is the COM new-enum member, and the custom marshaler turns the returned
        /// IEnumVARIANT into an IEnumerator so foreach works.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();

        [DispId(0)]
        object this[[In] int Index]
        {
            // Items come back as raw IUnknown objects, so callers must cast them to a concrete
            // interface.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
        }

        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
    }
}
