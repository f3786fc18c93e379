/*
 * Helpers for a partial handler base class that turn media database rows into dynamic objects with
 * id, width, height, timestamp and path. GetAssociatedMedia reads media ids from a link table and
 * passes each one to GetMedia. GetMedia adds every path it builds to the caller's asset list, if
 * one is given. GetDynamicFields wraps another overload in a new object.
 */
using BLSoft;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Nancy;
using NormeVex.SqlDataTools;
using NormeVex;
using System;
using System.Collections.Generic;

namespace SuperTicker.PlayerServer.Core {
    abstract partial class BaseHandler : ITypeHandler {
        /// <summary>
        /// Returns null when mediaId is null or no media row matches that id.
        /// </summary>
        protected static dynamic GetMedia(Request request, DataInstance db, long? mediaId, List<string> assetList) {
            dynamic result = null;
            if (mediaId != null) {
                result = db.Query(
                    "SELECT url, width, height, lastModified, (media IS NULL OR (media.source IS NOT NULL AND media.source LIKE 'ExternalUrl')) AS noData FROM media WHERE ID = @mediaId",
                    new[] { new Tuple<string, object>("@mediaId", mediaId.Value) },
                    0,
                    (dataInstance, reader, offset, context) => {
                        if (!reader.Read()) {
                            return null;
                        }

                        dynamic media = new CustomDynamic();

                        media.id = mediaId;
                        // Column order follows the SELECT: 0 url, 1 width, 2 height, 3
                        // lastModified, 4 noData.
                        media.width = reader.GetInt32(1);
                        media.height = reader.GetInt32(2);
                        media.timestamp = reader.GetDateTime(3);

                        // When noData is true, the stored url is used as the path as it is.
                        if (reader.GetBoolean(4)) {
                            media.path = reader.GetString(0);

                            assetList?.Add(media.path);
                        } else {
                            // Otherwise the path comes from the request's format string, for
                            // example "m/{0}" with id 42 gives "m/42".
                            media.path = string.Format(GetMediaFormat(request), mediaId);
                            assetList?.Add(media.path);
                        }

                        return media;
                    });
            }

            return result;
        }

        protected dynamic GetAssociatedMedia(Request request, DataInstance db, string mediaTable, string referenceField, long recordId, List<string> assetList, string orderByField = "order") {
            var result = new List<dynamic>();
            try {
                // Table and column names go into the SQL text as given, while recordId is bound as
                // a parameter.
                var mediaQuery = string.Format("SELECT mediaID FROM {0} WHERE {1}=@recordId", mediaTable, referenceField);
                if (!string.IsNullOrEmpty(orderByField))
                    mediaQuery += string.Format(" ORDER BY `{0}`", orderByField);
                foreach (var row in db.QuerySet(mediaQuery, new[] { new Tuple<string, object>("@recordId", recordId) })) {
                    // A failure on one row skips only that media item, and the rest are still
                    // read.
                    try {
                        if (row != null) {
                            var media = GetMedia(request, db, row.mediaID, assetList);
                            if (media != null)
                                result.Add(media);
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ex) { ErrorLog.Log("GetAssociatedMedia", ex); }
            // Never null: if the query fails, the list holds only the items collected before the
            // error, which was logged.
            return result;
        }

        protected dynamic GetDynamicFields(Request request, DataInstance db, string tagTable, string referenceField, long recordId, long? setId = null) {
            // A new object is filled by the overload and then returned.
            dynamic result = new CustomDynamic();
            this.GetDynamicFields(result, request, db, tagTable, referenceField, recordId, setId);
            return result;
        }
    }
}
