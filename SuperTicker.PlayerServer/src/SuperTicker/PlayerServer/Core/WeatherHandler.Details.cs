/*
 * Turns database weather detail rows into nested dynamic objects on a parent object. A row whose
 * detailType is "current" writes temperature, conditions and readings straight onto the parent.
 * Every other row becomes a new child object, stored in the parent's backing store under its
 * detail type. Each child gets high/low temperatures and day/night conditions. Media lookups use a
 * project path resolved once per call from the set id, and each row's extra tagged fields are
 * added last.
 */
using Nancy;
using NormeVex;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Generic;

namespace SuperTicker.PlayerServer.Core
{
    partial class WeatherHandler : BaseHandler
    {

        /// <summary>
        /// Fills parent in place and returns nothing; the only output is what gets written to
        /// parent and its backing store.
        /// </summary>
        protected void ProcessWeatherDetails(Request request, DataInstance db, long setId, IList<dynamic> records, CustomDynamic parent)
        {
            try
            {
                // Resolved once before the loop and shared by every GetWeatherMedia call for this
                // set.
                string partPath = GetProjectPathFromRundown(db, setId);
                var dictionary = parent.BackingStore;
                foreach (var row in records)
                {
                    // Spaces are stripped to form the child key, so "Next Day" is stored as
                    // "NextDay".
                    string detailType = ((string)row.detailType).Replace(" ", "");
                    dynamic parentContainer = parent;
                    // This test uses the unstripped detailType, so only an exact "current" lands
                    // on the parent itself.
                    if (row.detailType == "current")
                    {
                        // -999 marks a missing reading; the field is left unset rather than
                        // written with that value.
                        if (row.temp != -999)
                            parentContainer.temp = row.temp;
                        if (row.temp2 != -999)
                            parentContainer.feelslike = row.temp2;
                        parentContainer.conditions = new CustomDynamic();
                        parentContainer.conditions = new CustomDynamic();
                        parentContainer.conditions.text = row.weatherType1;
                        if (row.weatherId1 != null)
                        {
                            // Media is attached only when the row carries a weather id; the text
                            // is set regardless.
                            parentContainer.conditions.media = GetWeatherMedia(request, row.weatherId1, row.weatherType1 as string, partPath, row.weatherFile1 as string);

                        }
                    }
                    else
                    {
                        parentContainer = new CustomDynamic();
                        // Add throws if two rows reduce to the same key; the catch below then ends
                        // processing, and later rows are skipped.
                        dictionary.Add(detailType, parentContainer);
                        // A partUnique column, when the row has one, takes priority over
                        // detailTypeText as the display name.
                        if ((row as IDictionary<string, object>).ContainsKey("partUnique"))
                        {
                            parentContainer.name = row.partUnique;
                        }
                        else
                        {
                            parentContainer.name = row.detailTypeText;
                        }

                        // For forecast rows temp is read as the high and temp2 as the low, unlike
                        // the current row's temp and feels-like.
                        if (row.temp != -999)
                        {
                            parentContainer.high = row.temp;
                        }
                        if (row.temp2 != -999)
                        {
                            parentContainer.low = row.temp2;
                        }
                        parentContainer.conditions = new CustomDynamic();
                        parentContainer.conditions.day = new CustomDynamic();
                        parentContainer.conditions.day.text = row.weatherType1;
                        if (row.weatherId1 != null)
                        {
                            parentContainer.conditions.day.media = GetWeatherMedia(request, row.weatherId1, row.weatherType1 as string, partPath, row.weatherFile1 as string);
                        }
                        // A night block exists only if there is night text or a night weather id;
                        // each part is then filled independently.
                        if (!string.IsNullOrEmpty(row.weatherType2) || row.weatherId2 != null)
                        {
                            parentContainer.conditions.night = new CustomDynamic();
                            if (!string.IsNullOrEmpty(row.weatherType2))
                            {
                                parentContainer.conditions.night.text = row.weatherType2;
                            }
                            if (row.weatherId2 != null)
                            {
                                parentContainer.conditions.night.media = GetWeatherMedia(request, row.weatherId2, row.weatherType2 as string, partPath, row.weatherFile2 as string);
                            }
                        }
                    }

                    // These fields apply to both the current row and forecast rows, written onto
                    // whichever object was chosen above.
                    if (!string.IsNullOrEmpty(row.dayOfWeek))
                    {
                        parentContainer.dayofweek = row.dayOfWeek;
                    }
                    parentContainer.type = row.weatherType1;
                    if (row.pop != null)
                    {
                        parentContainer.pop = row.pop;
                    }
                    if (row.sunrise != null)
                    {
                        parentContainer.sunrise = row.sunrise;
                    }
                    if (row.sunset != null)
                    {
                        parentContainer.sunset = row.sunset;
                    }
                    if (!string.IsNullOrEmpty(row.windDirCardinal) || (row.windSpeed != null))
                    {
                        // Stored as a (direction, speed) pair; either side may be null when only
                        // the other is present.
                        parentContainer.wind = new KeyValuePair<object, object>(row.windDirCardinal, row.windSpeed);
                    }
                    if (row.pressure != null)
                    {
                        parentContainer.pressure = row.pressure;
                    }
                    if (row.humidity != null)
                    {
                        parentContainer.humidity = row.humidity;
                    }
                    if (row.uvIdx != null || !string.IsNullOrEmpty(row.uvText))
                    {
                        parentContainer.uv = new KeyValuePair<object, object>(row.uvIdx, row.uvText);
                    }

                    // Adds the row's tagged extra fields, looked up by its detailsId, to the same
                    // object.
                    GetDynamicFields(parentContainer, request, db, "weather_city_details_tag", "detailsID", row.detailsId);
                    
                }


            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so parent keeps whatever rows were written
                // before the failure.
                BLSoft.ErrorLog.Log("WrapWeatherDetails", ex);
            }

        }


    }
}
