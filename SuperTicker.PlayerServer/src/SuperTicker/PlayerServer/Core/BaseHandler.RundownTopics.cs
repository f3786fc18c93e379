/*
 * Returns rundown topics from the current topic onward, wrapping to the list start to pad the
 * result to ten entries.
 */
namespace SuperTicker.PlayerServer.Core
{
    #region Using ...

    using System;
    using System.Collections.Generic;

    using NormeVex.SqlDataTools;

    #endregion
    internal abstract partial class BaseHandler : ITypeHandler
    {
        #region Protected Functions ...

        protected dynamic GetRundownTopics( dynamic context )
        {
            dynamic result = new List<object>();
            // Copies the current topic through the end; ten or more here are all kept unpadded.
            for ( int i = context.contentRequest.Topic.Index; i < context.contentRequest.RundownTopicList.Count; i++ )
            {
                result.Add( context.contentRequest.RundownTopicList[ i ] );
            }

            // Count > 0 prevents an endless loop on an empty list. Example: four topics, index 2,
            // yield 2,3,0,1,2,3,0,1,2,3.
            while ( result.Count < 10 && context.contentRequest.RundownTopicList.Count > 0 )
            {
                for ( var helper = 0; helper < context.contentRequest.RundownTopicList.Count; helper++ )
                {
                    result.Add( context.contentRequest.RundownTopicList[ helper ] );
                    if ( result.Count >= 10 )
                    {
                        break;
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
