/*
 * Answers content queries for the weather topic by fetching one city row by id and then the
 * forecast detail rows for that city. GetCommand and GetParameters supply the paged city query and
 * its bound id. ProcessSingle turns each city row into a dynamic record with a nested weather
 * object, and GetWeatherDetails runs a second query to fill that object. Failures while filling a
 * record are logged, and the partly built record is still returned.
 */
using System;
using System.Collections.Generic;
using NormeVex;
using NormeVex.SqlDataTools;
using BLSoft;
using Nancy;
using Newtonsoft.Json;

namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    internal partial class WeatherHandler : BaseHandler
    {
        public WeatherHandler(InstanceData instance) : base(instance) { }

        protected override string Topic { get { return "weather"; } }

        protected override string GetCommand(InternalContentRequest contentRequest)
        {
            // SQL_CALC_FOUND_ROWS lets MySQL report the total match count regardless of LIMIT.
            // cityName is selected twice so the second copy can serve as the subtopic. The offset
            // and count are formatted into the text, while the city id stays a bound parameter.
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS C.ID as cityId, C.cityName as cityName, C.cityName as subtopic
                                        FROM weather_city C
                                        WHERE C.ID=@weatherId
                                        ORDER BY C.ID
                                        LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
        }

        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            // Binds @weatherId to the request's SubtopicId, so only a city whose ID equals that
            // value can match.
            return new Tuple<string, object>[]{
                new Tuple<string, object>("@weatherId", contentRequest.SubtopicId),
            };
        }

        protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
        {
            dynamic data = new CustomDynamic();
            dynamic cityData = new CustomDynamic();

            // The nested object is attached before the try, so data.weather exists even if filling
            // it throws.
            data.weather = cityData;

            try
            {
                data.type = "weather";
                data.id = record.cityId;
                data.index = index;
                data.topic = record.subtopic;
                cityData.city = record.cityName;

                // context.request and context.setId are resolved at run time, so a failure there
                // is caught below like any other.
                GetWeatherDetails(context.request, db, context.setId, record.cityId, cityData);
            }
            catch (Exception e)
            {
                // The exception is swallowed, and the method returns data with only the fields set
                // before the failure.
                ErrorLog.Log("WrapWeatherDetails", e);
            }
            return data;
        }

        /// <summary>
        /// This gets the weather detail records from the database and turns them into objects that are added to the parent given.
        /// </summary>
        /// <param name="request">the request object sent by Nancy</param>
        /// <param name="db">the database connection object</param>
        /// <param name="setId">the data set that is being made a part of</param>
        /// <param name="cityId">the city number we are looking at</param>
        /// <param name="parent">the parent object that the weather detail object is to be added to</param>
        private void GetWeatherDetails(Nancy.Request request, DataInstance db, long setId, long cityId, CustomDynamic parent)
        {
            // The LEFT JOINs keep detail rows that lack a matching weather entry or detail type,
            // leaving those columns null. Rows come out ordered by the type's sortOrder, then by
            // detail ID.
            var command = string.Format(@"SELECT D.ID as detailsId, D.dayOfWeek, D.temp, D.temp2, D.shortText, D.pop, D.uvIdx, D.uvText, D.windSpeed, D.windDirCardinal, D.windDirDegree, D.visibility, D.airQuality, D.pressure, D.pressureDir, D.dewPoint, D.humidity, D.day, D.sunrise, D.sunset, D.typeName as partUnique,
			                                    W1.id as weatherId1, W1.type as weatherType1, W1.filename as weatherFile1,
                                                W2.id as weatherId2, W2.type as weatherType2, W2.filename as weatherFile2,
                                                T.detailType as detailType, T.shortName as detailTypeText
				                                    FROM weather_city_details D
				                                    LEFT JOIN weather W1 ON W1.ID=D.weatherId
				                                    LEFT JOIN weather W2 ON W2.ID=D.weatherId2
				                                    LEFT JOIN weather_detail_type T ON T.detailType=D.detailType
				                                    WHERE D.cityID=@recordId
				                                    ORDER BY T.sortOrder, D.ID");
            var detailTableCityList = db.QuerySet(command, new Tuple<string, object>[1]{
					new Tuple<string, object>("@recordId", cityId)
				});

            // Passes the detail rows, the request, the set id and parent on to
            // ProcessWeatherDetails.
            ProcessWeatherDetails(request, db, setId, detailTableCityList, parent);
        }
    }
}
