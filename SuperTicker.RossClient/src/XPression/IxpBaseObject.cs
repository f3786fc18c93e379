/*
 * Declares the COM interface for a scene object: name, visibility, X position, bounding box and
 * type name, along with calls that walk the object tree and read or create metadata. The tree walk
 * uses GetFirstChild to step down one level and GetNextSibling to move across a level. Each result
 * comes back as an xpBaseObject out parameter, so a caller can keep walking from whatever object
 * it was given. Every member is an InternalCall stub, and its DispId chooses the COM member it
 * dispatches to.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("e6cc1676-bd49-45de-ad52-6d772e3193a2")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpBaseObject
    {
        /// <summary>
        /// Name is read and written as a BSTR through one DispId, 201, which the getter and setter
        /// share.
        /// </summary>
        [System.Runtime.InteropServices.DispId(201)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(201)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(201)] [param: System.Runtime.InteropServices.In()] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        set; }
        [System.Runtime.InteropServices.DispId(203)]
        bool Visible { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(203)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(203)] [param: System.Runtime.InteropServices.In()]
        set; }
        /// <summary>
        /// The getter marshals the box as a COM interface pointer. Its extent values are read live
        /// from that object through IBoundingBox.
        /// </summary>
        [System.Runtime.InteropServices.DispId(207)]
        XPression.IBoundingBox BoundingBox { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(207)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// PosX is the only coordinate this interface exposes. Other axes cannot be reached through
        /// it.
        /// </summary>
        [System.Runtime.InteropServices.DispId(216)]
        double PosX { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(216)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(216)] [param: System.Runtime.InteropServices.In()]
        set; }

        /// <summary>
        /// GetMetadata fills an existing metadata object into the out parameter, while
        /// CreateMetadata is the separate call that makes a new one. Test the bool result before
        /// relying on the out value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(246)]
        bool GetMetadata([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpMetadata Metadata);
        [System.Runtime.InteropServices.DispId(251)]
        string TypeName { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(251)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        get; }

        /// <summary>
        /// GetNextSibling is called on the current object to step to the next one at the same
        /// level. Starting from GetFirstChild and repeating this call goes through every child of a
        /// parent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(256)]
        bool GetNextSibling([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpBaseObject BaseObject);

        /// <summary>
        /// The child comes back as an out interface pointer. Check the bool result before using it
        /// to continue the walk.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(258)]
        bool GetFirstChild([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpBaseObject BaseObject);

        /// <summary>
        /// CreateMetadata pairs with GetMetadata above: this call creates metadata, that one
        /// retrieves it, and both return it through an out interface parameter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(273)]
        bool CreateMetadata([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpMetadata Metadata);
    }
}
