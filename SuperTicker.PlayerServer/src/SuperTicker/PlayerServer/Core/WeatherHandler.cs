/*
 * Builds display items for the "weather" topic. The overrides give the base handler its SQL text,
 * parameters and sort order for a single weather_city row, all aliased through C. For each city
 * record, ProcessSingle builds a dynamic item with a nested city object. It then queries that
 * city's detail rows and passes them to ProcessWeatherDetails to fill that object.
 */
using System;
using System.Collections.Generic;
using BLSoft;
using Nancy;
using NormeVex;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core
{
	partial class WeatherHandler : BaseHandler
	{
		public WeatherHandler(InstanceData instance) :
			base(instance)
		{
		}

		public override string Topic
		{
			get { return "weather"; }
		}

		protected override string IdTableShorthand
		{
			get { return "C"; }
		}

		/// <summary>
		/// Formats the alias into the queries below, so a change to IdTableShorthand moves
		/// GetOrderBy and the handler SQL together.
		/// </summary>
		protected string C
		{
			get { return IdTableShorthand; }
		}

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			return @"SELECT SQL_CALC_FOUND_ROWS T.cityName as broadcastName
										FROM weather_city T
										WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new Tuple<string, object>[]
			{
				new Tuple<string, object>("@subtopicId", subtopicId)
			};
		}

		protected override string GetOrderBy()
		{
			// With the alias "C" this yields "C.ID".
			return String.Format("{0}.ID", C);
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// note the return columns are passed to the display json, so it is not required to return all fields here
			// return all fields that match the record item for displaying, including item detail
			return String.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID as cityId, {1}.cityName as cityName, {2}.cityName as subtopic
										FROM weather_city {3}
										WHERE {4}.ID=@weatherId", C, C, C, C, C);
		}

		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			// The name must match @weatherId in GetHandlerCommand's SQL.
			return new[]
			{
				new Tuple<string, object>("@weatherId", contentRequest.SubtopicId)
			};
		}

		protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			dynamic item = new CustomDynamic();
			dynamic city = new CustomDynamic();

			// The city object is attached before the try, so the item carries a weather object
			// even if a later step throws.
			item.weather = city;

			try
			{
				item.type = "weather";
				item.id = record.cityId;

				// add the city
				item.index = index;
				item.topic = GetRundownTopics(context);
				city.city = record.cityName;

				// find all of the city details
				GetWeatherDetails(context.request, db, context.setId, record.cityId, city);
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so a partly built item is still
				// returned.
				ErrorLog.Log("WrapWeatherDetails", ex);
			}

			return item;
		}

		private void GetWeatherDetails(Request request, DataInstance db, long setId, long cityId, CustomDynamic parent)
		{
			// LEFT JOINs keep detail rows that lack a weather icon or detail type, leaving those
			// columns null; rows are ordered by the type's sortOrder, then by ID.
			string command = @"SELECT D.ID as detailsId, D.dayOfWeek, D.temp, D.temp2, D.shortText, D.pop, D.uvIdx, D.uvText, D.windSpeed, D.windDirCardinal, D.windDirDegree, D.visibility, D.airQuality, D.pressure, D.pressureDir, D.dewPoint, D.humidity, D.day, D.sunrise, D.sunset, D.typeName as partUnique,
												W1.id as weatherId1, W1.type as weatherType1, W1.filename as weatherFile1,
												W2.id as weatherId2, W2.type as weatherType2, W2.filename as weatherFile2,
												T.detailType as detailType, T.shortName as detailTypeText
													FROM weather_city_details D
													LEFT JOIN weather W1 ON W1.ID=D.weatherId
													LEFT JOIN weather W2 ON W2.ID=D.weatherId2
													LEFT JOIN weather_detail_type T ON T.detailType=D.detailType
													WHERE D.cityID=@recordId
													ORDER BY T.sortOrder, D.ID";

			var details = db.QuerySet(command,
				new[]
				{
					new Tuple<string, object>("@recordId", cityId),
				});

			ProcessWeatherDetails(request, db, setId, details, parent);
		}
	}
}
