using Nancy;
using NormeVex.SqlDataTools;
using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Represents a type handler that is capable of own data source management.
    /// </summary>
    public interface ITypeHandler
    {
        /// <summary>
        /// Gets a content item from the data source as a string value other than XML.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <param name="contentRequest"></param>
        /// <returns></returns>
        bool Get( Request request, DataInstance db, InternalContentRequest contentRequest );

        /// <summary>
        /// Gets a descriptive broadcast name for an action angle object.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <param name="subtopicId"></param>
        /// <returns></returns>
        string GetRundownTopicBroadcastName( Request request, DataInstance db, long subtopicId );
    }
}
