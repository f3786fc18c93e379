/*
 * Disposable scene contract that is set up from an IDataProvider, then switched online or offline
 * or cleared, with read and pop counters and a DoneEvent.
 */
using System;

namespace SuperTicker.ClientAPI
{
    public interface IScene : IDisposable
    {
        string Name { get; }
        bool Setup(IDataProvider dataProvider);
        bool SetOnline(int? framebufferIndex, int? layerOffset);
        bool SetOffline();
        bool Clear();
        event EventHandler DoneEvent;
        int ReadCount { get; }
        int PopCount { get; }
        bool IsOnline { get; }
        bool IsScroll { get; }
    }
}
