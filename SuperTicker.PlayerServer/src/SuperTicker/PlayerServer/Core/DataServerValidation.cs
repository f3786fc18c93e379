using System;
using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Represents the Validation state of a resource retrieved from a data server.
    /// </summary>
    public enum DataServerValidation
    {
        /// <summary>
        /// Resource is valid and was successfully retrieved from the server.
        /// </summary>
        Valid,

        /// <summary>
        /// Resource is invalid.  Server is unreachable.
        /// </summary>
        Unreachable,

        /// <summary>
        /// Resource is invalid.  Authentication to the server failed.
        /// </summary>
        AuthenticationFailed,

        /// <summary>
        /// Resource is invalid.  Version for the API is not supported.
        /// </summary>
        UnsupportedVersion,

        /// <summary>
        /// Resource is invalid for some other reason.
        /// </summary>
        Unknown,
    }
}
