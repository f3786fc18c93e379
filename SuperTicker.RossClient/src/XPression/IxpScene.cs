/*
 * Declares the COM scene interface that drives a scene on air and works with its contents.
 * SetOnline, SetOffline, GetOnline and IsOnline place a scene on a frame buffer layer, take it off
 * and report where it is, optionally with a transition and a director position. Prepare and
 * SceneDirector give access to the scene's director, GetCopy gives a separate copy of the scene,
 * and GetObject, CreateObject, GetFirstPublished and GetNextPublished reach the objects inside it.
 * Every member is an InternalCall stub bound to the COM object by DispId, so reordering or
 * renumbering the members would dispatch calls to the wrong COM member.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("ca823af9-a276-4875-b3e1-655b5076d5db")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpScene
    {

        /// <summary>
        /// FrameBufferIndex is the only required argument. LayerIndex defaults to 0 and
        /// DirectorPosition to -1 through DefaultParameterValue, and Transition is optional. A call
        /// such as SetOnline(1) sends frame buffer 1, layer 0 and position -1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(203)]
        bool SetOnline([System.Runtime.InteropServices.In()] int FrameBufferIndex, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.DefaultParameterValue(0)]
        int LayerIndex, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.DefaultParameterValue(-1)]
        int DirectorPosition, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        XPression.xpTransition Transition);
        /// <summary>
        /// The getter and setter share DispId 204 and pass the name as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispId(204)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(204)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(204)] [param: System.Runtime.InteropServices.In()] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        set; }
        /// <summary>
        /// The director is fetched as a COM interface each time this property is read, and Play is
        /// then called on it.
        /// </summary>
        [System.Runtime.InteropServices.DispId(206)]
        XPression.xpSceneDirector SceneDirector { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(206)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        get; }

        /// <summary>
        /// Scene is declared both In and Out and passed by ref, so C# needs the variable assigned
        /// before the call. Null is an assignment that satisfies this. The copy comes back through
        /// the same variable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(215)]
        bool GetCopy([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ref XPression.xpScene Scene);

        /// <summary>
        /// GetOnline returns through out values named like SetOnline's first two arguments, and its
        /// bool result should be checked before those values are used.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(216)]
        bool GetOnline(out int FrameBufferIndex, out int LayerIndex);
        /// <summary>
        /// Tag is a plain int that is read and written on the COM object. Nothing in this interface
        /// gives it a meaning.
        /// </summary>
        [System.Runtime.InteropServices.DispId(219)]
        int Tag { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(219)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(219)] [param: System.Runtime.InteropServices.In()]
        set; }

        /// <summary>
        /// Transition is optional, so SetOffline() with no arguments is a valid call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(226)]
        bool SetOffline([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        XPression.xpTransition Transition);
        /// <summary>
        /// IsOnline is a read-only flag. GetOnline is the member that also reports the frame buffer
        /// and layer.
        /// </summary>
        [System.Runtime.InteropServices.DispId(227)]
        bool IsOnline { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(227)] get; }

        /// <summary>
        /// dirPosition defaults to -1 through C# default syntax. It is a double, while SetOnline's
        /// DirectorPosition is an int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(234)]
        bool Prepare([System.Runtime.InteropServices.In()] double dirPosition = -1D);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(237)]
        bool GetMetadata([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpMetadata Metadata);

        /// <summary>
        /// Index selects the object, which comes back through the out interface, and the bool
        /// result should be checked first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(241)]
        bool GetObject([System.Runtime.InteropServices.In()] int Index, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpBaseObject BaseObject);
        [System.Runtime.InteropServices.DispId(242)]
        int ID { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(242)] get; }
        /// <summary>
        /// DefaultFramebufferID and DefaultFramebufferLayer are stored on the scene as ints with
        /// their own DispIds, 244 and 245. Nothing here shows them being used by SetOnline.
        /// </summary>
        [System.Runtime.InteropServices.DispId(244)]
        int DefaultFramebufferID { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(244)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(244)] [param: System.Runtime.InteropServices.In()]
        set; }
        [System.Runtime.InteropServices.DispId(245)]
        int DefaultFramebufferLayer { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(245)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(245)] [param: System.Runtime.InteropServices.In()]
        set; }

        /// <summary>
        /// Published objects are walked by calling GetFirstPublished once and then passing each
        /// object returned into GetNextPublished as Current.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(252)]
        bool GetFirstPublished([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpBaseObject BaseObject);

        /// <summary>
        /// GetNextPublished returns the following published object directly instead of through a
        /// bool and an out pair, so the result must be checked before it is used as the next
        /// Current.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(253)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        XPression.xpBaseObject GetNextPublished([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        XPression.xpBaseObject Current);

        /// <summary>
        /// ObjType is passed as a BSTR. ParentObject is optional, so a call can leave it out. The
        /// new object comes back through NewObject, and the bool result should be checked first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(256)]
        bool CreateObject([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string ObjType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpBaseObject NewObject, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        XPression.xpBaseObject ParentObject);
        /// <summary>
        /// IsGroup and IsChild are read-only flags that the engine reports.
        /// </summary>
        [System.Runtime.InteropServices.DispId(259)]
        bool IsGroup { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(259)] get; }
        [System.Runtime.InteropServices.DispId(261)]
        bool IsChild { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(261)] get; }
        /// <summary>
        /// Project returns the owning project as a COM interface, which gives access to its
        /// materials and other scenes.
        /// </summary>
        [System.Runtime.InteropServices.DispId(278)]
        XPression.xpProject Project { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(278)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        get; }

        /// <summary>
        /// CreateMetadata makes new metadata, while GetMetadata above retrieves it. Both return it
        /// through an out interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(279)]
        bool CreateMetadata([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpMetadata Metadata);
    }
}
