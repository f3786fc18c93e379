/*
 * Declares the delegate signature for scene-group state events. The scene's state arrives as a
 * plain int, not as the OnlineState enum.
 */
namespace XPression
{
    [System.Runtime.InteropServices.TypeIdentifier("46a641d5-79f0-44b1-a244-a2f7a92f26a1", "XPression.IxpSceneGroupEvents_OnSceneStateEventHandler")]
    public delegate void IxpSceneGroupEvents_OnSceneStateEventHandler([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] XPression.xpScene Scene,
    [System.Runtime.InteropServices.In()] int State);
}
