/*
 * Declares the COM scene director interface, which has a single Play call reached through
 * IxpScene.SceneDirector.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("8440bd00-52d2-4f40-9d0e-12c8974679bf")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpSceneDirector
    {

        /// <summary>
        /// WaitFor defaults to false and TimeOut to -1, so Play() passes both defaults to the
        /// engine.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(201)]
        bool Play([System.Runtime.InteropServices.In()] bool WaitFor = false, [System.Runtime.InteropServices.In()] int TimeOut = -1);
    }
}
