/*
 * Declares a COM attribute that can be read and written as text. Both members pass strings as
 * BSTRs and run on the COM object through their DispIds.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("34529c15-c5fa-4793-9b97-d0d7ab8aa6bf")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpAttribute
    {

        /// <summary>
        /// Default is optional and may be omitted. The value returned is whatever string the COM
        /// side produces for the attribute.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(201)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string AsString([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Default);

        /// <summary>
        /// The string goes in as a BSTR. The returned bool is the only sign of whether the write
        /// was accepted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(206)]
        bool SetString([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Value);
    }
}
