/*
 * Holds the fixed lowercase string values that name each kind of topic, as constants on one class.
 */
using System;
using System.Data.Common;
using Newtonsoft.Json;
using NormeVex.SqlDataTools;
using NormeVex;
using Tuple = System.Tuple;

namespace SuperTicker.PlayerServer.Core
{
	public class TopicType
	{
		/// <summary>
		/// Four values are plural (alerts, closings, elections, events) while the rest are
		/// singular, so a value cannot be derived from its constant's name.
		/// </summary>
		public const string Alert = "alerts";
		public const string Background = "background";
		public const string Bug = "bug";
		public const string Closing = "closings";
		public const string Custom = "custom";
		public const string Election = "elections";
		public const string Event = "events";
		public const string Facebook = "facebook";
		public const string Financial = "financial";
		public const string Promo = "promo";
		public const string Query = "query";
		public const string Score = "score";
		public const string Sponsor = "sponsor";
		public const string Story = "story";
		public const string Traffic = "traffic";
		public const string Twitter = "twitter";
		public const string Weather = "weather";
	}
}
