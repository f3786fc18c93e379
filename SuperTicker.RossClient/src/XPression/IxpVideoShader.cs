namespace XPression
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("EC1C9BE6-2532-4CF2-B03A-634988D8D10A"), TypeIdentifier]
    public interface IxpVideoShader : IxpBaseShader
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xc9)]
        bool SetFileName([In, MarshalAs(UnmanagedType.BStr)] string FileName);

        [DispId(0xd7)]
        bool Enabled { [DispId(0xd7), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0xd7), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(302)]
        bool AutoStart { [DispId(302), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(302), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(303)]
        bool Unshaped { [DispId(303), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(303), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    [Guid("0403E507-CC3A-4D82-9934-A33FE98C8E50"), TypeIdentifier("46a641d5-79f0-44b1-a244-a2f7a92f26a1", "XPression.OnlineState")]
    public enum OnlineState
    {
        osCued = 10,
        osDataApplied = 7,
        osDataCued = 8,
        osDataPartial = 9,
        osDownloading = 6,
        osNone = 0,
        osOnline = 5,
        osPaused = 4,
        osPreparing = 1,
        osTransitionIn = 2,
        osTransitionOut = 3
    }

    [Guid("91D40CDD-CB71-4425-988B-B65E36BDF7BB"), TypeIdentifier("46a641d5-79f0-44b1-a244-a2f7a92f26a1", "XPression.PlayMode")]
    public enum PlayMode
    {
        pm_Loop = 1,
        pm_Once = 0,
        pm_PingPong = 2,
        pm_Stopped = -1
    }
}
