/*
 * Declares a read-only COM view of a box's extent, reached through IxpBaseObject.BoundingBox, with
 * width, height and the minimum and maximum X and Y as doubles. Guid and ComImport bind the
 * interface to the COM interface with that identifier, and TypeIdentifier lets the runtime treat
 * it as the same type as any other declaration carrying that GUID. Each getter is an InternalCall
 * stub, so the COM object supplies every value. The DispIds pick the dispatch member for each
 * property and must not be changed or reused.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("947e601c-9d86-4658-9b5a-3b3ce1ed8423")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IBoundingBox
    {
        /// <summary>
        /// Width and Height come from their own getters, so nothing in this declaration makes them
        /// equal to MaxX minus MinX or MaxY minus MinY.
        /// </summary>
        [System.Runtime.InteropServices.DispId(201)]
        double Width { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(201)] get; }
        [System.Runtime.InteropServices.DispId(202)]
        double Height { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(202)] get; }
        /// <summary>
        /// The minimum and maximum pairs use DispIds 206/207 and 209/210; changing the number or
        /// the declared order would make calls land on a different COM member.
        /// </summary>
        [System.Runtime.InteropServices.DispId(206)]
        double MinX { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(206)] get; }
        [System.Runtime.InteropServices.DispId(207)]
        double MinY { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(207)] get; }
        [System.Runtime.InteropServices.DispId(209)]
        double MaxX { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(209)] get; }
        [System.Runtime.InteropServices.DispId(210)]
        double MaxY { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(210)] get; }
    }
}
