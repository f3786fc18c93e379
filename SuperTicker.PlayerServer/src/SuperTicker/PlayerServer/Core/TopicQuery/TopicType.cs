/*
 * Defines fourteen fixed string keys for topic categories as compile-time constants, so they are
 * read through the class name and need no instance.
 */
namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    /// <summary>
    /// Topic type can be used to narrow down the queries needing to execute.  
    /// </summary>
    public class TopicType
    {
        /// <summary>
        /// Several values are plural (alerts, elections, closings, events) while their constant
        /// names are singular, so reference the constant instead of retyping the string.
        /// </summary>
        public const string Alert = "alerts";
        public const string Election = "elections";
        public const string Story = "story";
        public const string Score = "score";
        public const string Weather = "weather";
        public const string Twitter = "twitter";
        public const string Facebook = "facebook";
        public const string Traffic = "traffic";
        public const string Financial = "financial";
        public const string Closing = "closings";
        public const string Event = "events";
        public const string Promo = "promo";
        public const string Background = "background";
        public const string Bug = "bug";
    }
}
