using Nancy;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Represents a class capable of retrieving an Instance object representing multiple hosts.
    /// </summary>
    public interface IInstanceManager
    {
        /// <summary>
        /// Attempts to retrieve an instance object representing multiple hosts.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Instance FindInstance( Request request );
    }
}
