using System;

namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance : IDisposable
    {
    }
}
