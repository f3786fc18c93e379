/*
 * Declares the base COM interface for shaders: a file name that can be set by method or by
 * property, a read-only type name, and an enabled flag. IxpAPITextureShader derives from it. Every
 * member is an InternalCall stub dispatched by DispId.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("bba4729e-379e-4ac0-b134-a5a5f39f750a")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpBaseShader
    {

        /// <summary>
        /// SetFileName passes the name as a BSTR and returns a bool. The FileName property below
        /// sets the same value but gives no result to check, so this method is the route that
        /// reports success or failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(201)]
        bool SetFileName([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FileName);
        /// <summary>
        /// TypeName is read-only and comes back as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispId(209)]
        string TypeName { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(209)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// The FileName getter and setter share DispId 210, a different member from the SetFileName
        /// method at 201.
        /// </summary>
        [System.Runtime.InteropServices.DispId(210)]
        string FileName { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(210)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(210)] [param: System.Runtime.InteropServices.In()] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        set; }
        /// <summary>
        /// IxpAPITextureShader reuses DispId 215 for its own Enabled, so setting the property
        /// through either interface reaches the same dispatch member.
        /// </summary>
        [System.Runtime.InteropServices.DispId(215)]
        bool Enabled { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(215)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(215)] [param: System.Runtime.InteropServices.In()]
        set; }
    }
}
