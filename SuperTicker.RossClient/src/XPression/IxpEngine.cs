/*
 * Declares the COM engine entry point for managing projects: it loads, adds, counts, finds and
 * removes projects, and clears a layer of a frame buffer. A project comes back from
 * GetProjectByName as an out xpProject. The same type is what RemoveProject takes, so a lookup
 * result can be handed straight to removal. Every member is an InternalCall stub bound by DispId.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("7a5fdb52-1c40-42ae-9a84-26496715d749")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpEngine
    {
        /// <summary>
        /// LoadProject takes the file name as a BSTR and reports through its bool result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(204)]
        bool LoadProject([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FileName);

        /// <summary>
        /// Both Index and LayerIndex are ints passed to the engine as they are, and no range checks
        /// happen here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(226)]
        bool ClearFrameBufferLayer([System.Runtime.InteropServices.In()] int Index, [System.Runtime.InteropServices.In()] int LayerIndex);
        /// <summary>
        /// ProjectCount is read live from the engine on every access, so it changes after
        /// AddProject or RemoveProject succeeds.
        /// </summary>
        [System.Runtime.InteropServices.DispId(261)]
        int ProjectCount { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(261)] get; }

        /// <summary>
        /// Activate carries DefaultParameterValue(true) but has no Optional attribute. C# therefore
        /// still requires callers to pass it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(265)]
        bool AddProject([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FileName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.DefaultParameterValue(true)] bool Activate);

        /// <summary>
        /// The project goes in as a COM interface pointer, so it must be an object the engine
        /// returned, such as the result of GetProjectByName.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(266)]
        bool RemoveProject([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        XPression.xpProject Project);

        /// <summary>
        /// The name is passed as a BSTR and the match comes back as an out interface. Check the
        /// bool result before using Project.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(270)]
        bool GetProjectByName([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Name,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpProject Project);
    }
}
