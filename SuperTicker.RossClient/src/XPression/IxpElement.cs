/*
 * Declares a COM element with the same text read and write pair as IxpAttribute. The DispIds are
 * the same, 201 and 206, but it is a separate interface with its own GUID.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("5b75ac8c-d7bd-4619-acb9-3ee4c6c65981")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpElement
    {

        /// <summary>
        /// Default is optional. The result is a BSTR produced by the COM object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(201)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string AsString([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Default);

        /// <summary>
        /// SetString returns a bool that tells the caller whether the new string was taken.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(206)]
        bool SetString([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Value);
    }
}
