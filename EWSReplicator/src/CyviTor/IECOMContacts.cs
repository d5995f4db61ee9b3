/*
 * Describes a COM collection for .NET callers: foreach goes through the DispId -4 enumerator,
 * whose IEnumVARIANT is wrapped as an IEnumerator, while the default indexer reads items and Count
 * gives the size.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CyviTor;

[ComImport]
[Guid("56E96CB4-F4DD-4740-B26D-943E4D93F6B2")]
[TypeIdentifier]
public interface IECOMContacts : IEnumerable
{
    [DispId(-4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();

    /// <summary>
    /// Each item comes back as an IUnknown-based object, so callers must cast it to the interface
    /// they expect.
    /// </summary>
    [DispId(0)]
    object this[[In] int Index]
    {
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        get;
    }

    [DispId(1)]
    int Count
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }
}
