/*
 * Builds weather playlist content for a broadcast subtopic by overriding WeatherHandler's SQL
 * text, parameters and ordering, then shaping the returned rows. The main query joins each city's
 * detail rows to a subquery of that subtopic's playlist items, and the count query counts the same
 * playlist rows without any limit. ProcessResultSet groups the detail rows by playlist item and
 * has ProcessWeatherDetails fill one weather object per item.
 */
using BLSoft;
using NormeVex;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using RawData = System.Collections.Generic.List<NormeVex.CustomDynamic>;
using DataSet = System.Collections.Concurrent.ConcurrentDictionary<short, System.Collections.Generic.List<object>>;

namespace SuperTicker.PlayerServer.Core
{
	internal class WeatherPlaylistHandler : WeatherHandler
	{
		public WeatherPlaylistHandler(InstanceData instance)
			: base(instance) {
		}

		/// <summary>
		/// This value is the alias that the select list, ON clause and GetOrderBy put before column
		/// names, but the subquery alias itself is the literal word cities, so changing one means
		/// changing the other.
		/// </summary>
		protected override string IdTableShorthand { get { return "cities"; } }
		protected string cities { get { return IdTableShorthand; } }

		/// <summary>
		/// Gets the SQL string to get the broadcast topic name.
		/// </summary>
		protected override string GetTopicBroadcastNameCommand(DataInstance db) {
			return
				@"SELECT SQL_CALC_FOUND_ROWS T.name as broadcastName
										FROM weather_playlist T
										WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId) {
			return new[] {
				new Tuple<string, object>("@subtopicId", subtopicId),
			};
		}

		protected override string GetOrderBy() {
			// Sorting by priority, then playlist item, then city keeps each item's detail rows
			// together; inside an item, rows follow the detail type's sortOrder and then the
			// detail ID.
			return $"{cities}.priority DESC, {cities}.playlistItemId, {cities}.cityId, T.sortOrder, D.ID";
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db) {
			// The @injectLimit marker sits inside the subquery, so any limit placed there bounds
			// playlist items rather than detail rows. The LEFT JOINs keep detail rows that have no
			// weather icon or detail type.
			return $@"SELECT {cities}.playlistItemId as playlistItemId, {cities}.subtopic AS subtopic, {cities}.cityId as cityId, {cities}.cityName as cityName,
						D.ID as detailsId, D.dayOfWeek, D.temp, D.temp2, D.shortText, D.pop, D.uvIdx, D.uvText, D.windSpeed, D.windDirCardinal,
						D.windDirDegree, D.visibility, D.airQuality, D.pressure, D.pressureDir, D.dewPoint, D.humidity, D.day, D.sunrise, D.sunset,
						W1.id as weatherId1, W1.type as weatherType1, W1.filename as weatherFile1,
						W2.id as weatherId2, W2.type as weatherType2, W2.filename as weatherFile2,
						T.detailType as detailType, T.shortName as detailTypeText
							FROM weather_city_details D
							LEFT JOIN weather W1 ON W1.ID=D.weatherId
							LEFT JOIN weather W2 ON W2.ID=D.weatherId2
							LEFT JOIN weather_detail_type T ON T.detailType=D.detailType
							INNER JOIN (SELECT C.ID as cityId, C.cityName as cityName, P.ID as playlistItemId, PP.name as subtopic, P.priority as priority FROM weather_city C
														INNER JOIN weather_playlist_item P ON P.cityId=C.ID
														INNER JOIN weather_playlist PP ON PP.ID=@subtopicId AND PP.ID=P.playlistID
														ORDER BY P.priority DESC, P.ID, C.ID
														@injectLimit
							) cities ON {cities}.cityId=D.cityID";
		}

		protected override string GetCountCommand() {
			// The joins match the subquery's joins so the total agrees with the items listed.
			return $@"SELECT COUNT(*) FROM weather_city C
								INNER JOIN weather_playlist_item P ON P.cityId=C.ID
								INNER JOIN weather_playlist PP ON PP.ID=@subtopicId AND PP.ID=P.playlistID";
		}

		protected override List<object> ProcessResultSet(DataInstance db, int baseIndex, dynamic context, List<object> records, List<string> assetList, long total) {
			var results = new List<object>();
			// Rows are grouped by playlist item, so each city on the playlist becomes one on-air
			// item however many detail rows it has. Groups keep the order of their first row, which
			// follows the priority-descending ORDER BY.
			var groupedRows = records.GroupBy(x => ((dynamic)x).playlistItemId);
			int index = baseIndex;
			// There is one record per city in details set
			// Wrap into weather object
			foreach (var row in groupedRows) {
				dynamic firstRecord = row.First();
				dynamic uiRecord = new CustomDynamic();
				dynamic weatherSet = new CustomDynamic();
				uiRecord.weather = weatherSet;
				try {
					uiRecord.type = "weather";
					uiRecord.id = firstRecord.cityId;
					// Indexes count up from baseIndex. For example, with baseIndex 1 and total 3
					// the items get 1, 2 and 3, and the first is flagged firstitem and the last
					// lastitem.
					uiRecord.index = index++;
					uiRecord.topic = GetRundownTopics(context);
					uiRecord.indextotal = total;
					if (uiRecord.index == 1) uiRecord.firstitem = true;
					if (uiRecord.index == total) uiRecord.lastitem = true;
					weatherSet.city = firstRecord.cityName;
					ProcessWeatherDetails(context.request, db, context.setId, row.ToList(), weatherSet);
					results.Add(uiRecord);
				}
				catch (Exception ex) {
					// A group that throws is logged and dropped, but index was already advanced,
					// so the numbering keeps a gap.
					ErrorLog.Log("WrapWeatherDetails", ex);
				}
			}
			return results;
		}

		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest) {
			return new[] {
				new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId),
			};
		}
	}
}
