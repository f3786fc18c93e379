/*
 * Builds API responses for projects and zones from a SQL data source. WrapProject adds a file
 * name, a data URL built from the request's base URL, and a graphics list to a project record.
 * GetGraphics resolves a show ID from either the record's ID or its show code. GetZones lists the
 * zones of a rundown set's project with per-zone subtopic counts, handing each row to WrapZone
 * along with the request and count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Configuration;
using Nancy;
using Nancy.ModelBinding;
using NormeVex.SqlDataTools;


namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance : IDisposable
    {
        #region API
        public object WrapProject(DataInstance db, int index, dynamic record, dynamic context)
        {
            // Strips the directory and extension, e.g. a path "a/b/intro.json" gives "intro".
            record.file = Path.GetFileNameWithoutExtension(record.path);
            record.dataUrl = string.Format("{0}/api/projectdata?id={1}", GetBaseUrl(context.request), record.id);

            // The nullable cast lets a missing show ID come through as null instead of failing.
            var showId = (long?) record.showId;
            var showCode = (string) record["showCode"];

            // also include graphics
            record.graphics = GetGraphics(db, showId, showCode, record.id);
            return record;
        }


        private static IEnumerable<object> GetGraphics(DataInstance db, long? showId, string showCode, long? projectId)
        {
            object resolvedShowId = null;
            if (showId.HasValue)
            {
                resolvedShowId = showId.Value;
            }

            // The show code is looked up only when no numeric ID was given; if neither exists,
            // resolvedShowId stays null, the show_scene join never matches, and only zoned topic
            // scenes are returned.
            if (resolvedShowId == null && showCode != null)
            {
                resolvedShowId = db.QueryValue("SELECT S.ID as showId FROM `show` S WHERE S.LiteSwitchCode = @showCode",
                    "@showCode", showCode);
            }

            // A scene is kept if it is a topic scene with a zone, or if it is linked to the
            // resolved show.
            return db.QuerySet(@"SELECT S.name as name, T.name as type, Z.name as zone
                                    FROM scene S
                                    LEFT JOIN show_scene SS ON (SS.showID=@showId AND SS.sceneID=S.ID)
                                    LEFT JOIN scene_type T ON T.ID=S.sceneTypeID
                                    LEFT JOIN zone Z ON Z.ID=S.zoneID
                                    WHERE S.projectID=@projectId
                                    AND ((Z.name is not null AND T.sceneClass='topic') OR SS.ID is not null)
                                    ORDER BY name",
                new Tuple<string, object>("@showId", resolvedShowId),
                new Tuple<string, object>("@projectId", projectId)
            );
        }

        private IEnumerable<object> GetZones(Request request, DataInstance db, long? setId, int count = 10)
        {
            // Without a set ID no query runs and null is returned, not an empty list.
            if (!setId.HasValue)
            {
                return null;
            }

            // The subquery counts subtopics of rundowns in this set and zone; zones are sorted by
            // their order column, then by name.
            var sql = @"SELECT Z.name AS name, Z.ID as zoneId, Z.projectID, @setId AS setId, (
                            SELECT COUNT(S.ID)
                                FROM rundown_subtopic S
                                RIGHT JOIN rundown I ON I.ID=S.rundownID
                                WHERE I.zoneID=Z.ID
                                AND I.setID=@setId
                        ) as count
                        FROM zone Z
                        RIGHT JOIN rundown_set R on R.ID=@setId
                        WHERE R.projectID=Z.projectID
                        ORDER BY Z.`order`, Z.name";

            return db.QuerySet(sql, new Tuple<string, object>("@setId", setId.Value), 0, WrapZone, new
            {
                request = request,
                count = count
            });
        }

        #endregion
    }
}
