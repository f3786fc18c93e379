/*
 * Declares a COM project interface that reads its file name, counts and fetches scenes by index or
 * by name, looks up, checks and creates materials, and creates scenes. GetSceneName(i) and
 * GetScene(i) together with SceneCount let a caller list the scenes by index. AsCopy defaults to
 * true in both scene getters, so a caller that leaves it out gets whatever the engine hands back
 * for a copy request. Every member is an InternalCall stub bound by DispId.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("7d1467d2-c626-4a29-a293-85bc026c7b08")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpProject
    {
        [System.Runtime.InteropServices.DispId(202)]
        string FileName { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(202)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// SceneCount gives the bound for the Index passed to GetScene and GetSceneName.
        /// </summary>
        [System.Runtime.InteropServices.DispId(204)]
        int SceneCount { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(204)] get; }

        /// <summary>
        /// AsCopy defaults to true through C# default syntax, so callers can omit it. The scene
        /// comes back as an out interface, and the bool result should be checked first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(205)]
        bool GetScene([System.Runtime.InteropServices.In()] int Index, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpScene Scene, [System.Runtime.InteropServices.In()] bool AsCopy = true);

        /// <summary>
        /// GetSceneByName is the by-name form of GetScene, with the same AsCopy default of true and
        /// the same out-parameter contract.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(206)]
        bool GetSceneByName([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Name,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpScene Scene, [System.Runtime.InteropServices.In()] bool AsCopy = true);

        /// <summary>
        /// GetMaterialByName returns the match through an out interface. MaterialExistsByName
        /// answers the same question without handing back an object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(211)]
        bool GetMaterialByName([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Name,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpMaterial Material);

        /// <summary>
        /// The name is passed as a BSTR, and the only result is the bool.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(219)]
        bool MaterialExistsByName([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Name);

        /// <summary>
        /// Unlike the other getters, GetSceneName returns the name directly as a BSTR and has no
        /// success flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(221)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetSceneName([System.Runtime.InteropServices.In()] int Index);

        /// <summary>
        /// CreateMaterial returns the new material directly as a COM interface, with no bool
        /// result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(231)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        XPression.xpMaterial CreateMaterial();

        /// <summary>
        /// AddToProject is passed to the engine as given. The new scene comes back through the out
        /// interface, and the bool result should be checked first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(233)]
        bool CreateScene([System.Runtime.InteropServices.In()] bool AddToProject,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        out XPression.xpScene Scene);
    }
}
