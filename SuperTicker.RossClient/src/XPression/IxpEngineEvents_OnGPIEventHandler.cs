/*
 * Declares the delegate signature for engine GPI events, which carry a board id, a pin id and the
 * pin's boolean state.
 */
namespace XPression
{
    [System.Runtime.InteropServices.TypeIdentifier("46a641d5-79f0-44b1-a244-a2f7a92f26a1", "XPression.IxpEngineEvents_OnGPIEventHandler")]
    public delegate void IxpEngineEvents_OnGPIEventHandler([System.Runtime.InteropServices.In()] int BoardID, [System.Runtime.InteropServices.In()] int PinID, [System.Runtime.InteropServices.In()] bool PinState);
}
