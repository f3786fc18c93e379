/*
 * Declares the delegate signature for scene online-state events, which carry the scene and an
 * OnlineState value.
 */
namespace XPression
{
    [System.Runtime.InteropServices.TypeIdentifier("46a641d5-79f0-44b1-a244-a2f7a92f26a1", "XPression.IxpSceneEvents_OnOnlineStateEventHandler")]
    public delegate void IxpSceneEvents_OnOnlineStateEventHandler([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] XPression.xpScene Scene,
    [System.Runtime.InteropServices.In()] XPression.OnlineState State);
}
