/*
 * Answers remote HTTP requests for show and project data. Each query opens a DataInstance through
 * GetDataInstance, disposes of it afterwards, and passes each row to WrapShow or WrapProject
 * together with an object holding the request. GetCurrentShow also records the current and next
 * show names and times on the instance: they come from the schedule when the scheduler is on and
 * are cleared when it is off. The static helpers turn strings or objects into Nancy responses and
 * build the base URL that the front end appends paths to.
 */
using Nancy;
using NormeVex.Automation;
using NormeVex.SqlDataTools;
using System;
using System.Dynamic;
using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
	public partial class Instance
    {
		public object GetCurrentShow(Request request, string playerName)
		{
			// playerName comes from the caller, not from this instance's settings. It feeds both
			// the schedule lookup and the player join.
			bool isScheduled = Settings.SchedulerSettings.Enabled;

			if (string.IsNullOrEmpty(playerName))
			{
				return null;
			}

			using (DataInstance db = GetDataInstance())
			{
				// A null DataInstance, like an empty name, returns null before any show property
				// is set, so those properties keep their previous values.
				if (db == null)
				{
					return null;
				}

				if (isScheduled)
				{
					var now = DateTime.Now;
					var scheduledShows = GetNextScheduledShows(now, playerName);
					ScheduledShow currentShow = null;
					ScheduledShow nextShow = null;

					// The first entry counts as current once its Start has passed, and the second
					// then becomes next; otherwise the first is only next. With entries starting
					// at 9:00 and 11:00, at 10:00 the 9:00 show is current and the 11:00 one is
					// next. At 8:00 nothing is current, the 9:00 show is next, and the method
					// returns null.
					if (scheduledShows.Count > 0)
					{
						nextShow = scheduledShows.First();
						if (nextShow.Start <= now)
						{
							currentShow = nextShow;
							nextShow = null;
							if (scheduledShows.Count > 1)
							{
								nextShow = scheduledShows[1];
							}
						}
					}

					//set properties
					if (nextShow != null)
					{
						NextShowName = nextShow.Name;
						NextShowStartTime = nextShow.Start;
					}
					else
					{
						NextShowName = null;
						NextShowStartTime = null;
					}

					if (currentShow != null)
					{
						CurrentShowName = currentShow.Name;
						CurrentShowStartTime = currentShow.Start;
						CurrentShowEndTime = currentShow.End;

						// The LEFT JOINs keep the show even if it has no rundown set or project;
						// those fields then come back null.
						return db.QuerySingle(@"SELECT S.ID as showId, S.name as showName,
                                                        R.ID as setId, R.name as rundownName,
                                                        P.ID as projectId, P.name as projectName, P.path as projectPath, P.details as projectDetails
                                                        FROM `show` S
                                                        LEFT JOIN rundown_set R ON R.ID=S.rundown_setID
                                                        LEFT JOIN project P ON P.ID=S.projectID
                                                        WHERE S.ID=@showId", "@showId", currentShow.ShowId, 0, WrapShow, new { request });
					}
					else
					{
						CurrentShowName = null;
						CurrentShowStartTime = null;
						CurrentShowEndTime = null;
						// Nothing is running now: the current-show properties are cleared and the
						// caller gets null.
						return null;
					}
				}
				else
				{
					// Without the scheduler, every schedule property is cleared and the show is
					// the one stored as the player's current_theme.
					CurrentShowName = null;
					CurrentShowStartTime = null;
					CurrentShowEndTime = null;
					NextShowName = null;
					NextShowStartTime = null;

					// The inner join to player yields no row when the player name is unknown or
					// the player has no current_theme.
					return db.QuerySingle(@"SELECT S.ID as showId, S.name as showName,
                                                R.ID as setId, R.name as rundownName,
                                                P.ID as projectId, P.name as projectName, P.path as projectPath, P.details as projectDetails
                                                FROM `show` S
                                                LEFT JOIN rundown_set R ON R.ID=S.rundown_setID
                                                LEFT JOIN project P ON P.ID=S.projectID
                                                INNER JOIN player PL ON PL.player_name=@playerName AND S.ID=PL.current_theme", "@playerName", playerName, 0, WrapShow, new { request });
				}
			}
		}

		public object GetShow(Request request, long? id, string code)
		{
			object result;

			// Only a null code counts as absent; an empty code still runs the code query.
			if (!id.HasValue && code == null)
			{
				return null;
			}

			using (DataInstance db = GetDataInstance())
			{
				// An id wins over a code when both are given. Both queries use plain comma joins,
				// so a show whose rundown set or project is missing returns no row, unlike in
				// GetCurrentShow.
				if (id.HasValue)
				{
					result = db.QuerySingle(@"SELECT S.ID as showId, S.name as showName,
                                                R.ID as setId, R.name as rundownName,
                                                P.ID as projectId, P.name as projectName, P.path as projectPath, P.details as projectDetails
                                                FROM `show` S, rundown_set R, project P
                                                WHERE S.ID= @showId AND 
                                                R.ID= S.rundown_setID AND P.ID= S.projectID", "@showId", id.Value, 0, WrapShow, new { request });
				}
				else
				{
					// Selects showCode in place of showId, so the wrapped result identifies the
					// show by its code.
					result = db.QuerySingle(@"SELECT S.LiteSwitchCode as showCode, S.name as showName,
                                            R.ID as setId, R.name as rundownName,
                                            P.ID as projectId, P.name as projectName, P.path as projectPath, P.details as projectDetails
                                            FROM `show` S, rundown_set R, project P
                                            WHERE S.LiteSwitchCode=@showCode AND 
                                            R.ID= S.rundown_setID AND P.ID= S.projectID", "@showCode", code, 0, WrapShow, new { request });
				}
			}

			return result;
		}

		public object GetAllProjects(Request request)
		{
			using (DataInstance db = GetDataInstance())
			{
				// showId is selected as NULL so that each row has the same columns as the result
				// of GetProject.
				return db.QuerySet(@"SELECT NULL AS showId, P.ID as id, P.name as name, P.path as path, P.details as details FROM project P", WrapProject, 0, new { request });
			}
		}

		public object GetProject(Request request, long? showId, string showCode, long? id)
		{
			using (DataInstance db = GetDataInstance())
			{
				// showId and showCode are echoed back from the arguments, not read from a table. A
				// null id is sent as 0, so the lookup then runs against project ID 0.
				return db.QuerySingle(@"SELECT @showId as showId, @showCode as showCode, P.ID as id, P.name as name, P.path as path, P.details as details
                                            FROM project P
                                            WHERE P.ID=@projectId", new[] {
                                new Tuple<string, object>("@showId", showId),
                                new Tuple<string, object>("@showCode", showCode),
                                new Tuple<string, object>("@projectId", id ?? 0),
                            }, 0, WrapProject, new { request });
			}
		}

		static public Response ReturnTextAsJson(string text)
		{
			// Nancy turns the string into the response body. The cache header makes clients fetch
			// again instead of reusing an earlier answer.
			Response response = text;
			response.Headers.Add("Cache-Control", "no-cache, must-revalidate");
			response.ContentType = "application/json";
			return response;
		}

		static public Response ReturnText(string text)
		{
			// Unlike ReturnTextAsJson, this adds no cache header.
			Response response = text;
			response.ContentType = "text/plain";
			return response;
		}

		static public Response ReturnObjectAsJson(object model)
		{
			// A serialization failure becomes a 500 response with the exception message as its
			// reason phrase, instead of propagating to the caller.
			try
			{
				return ReturnTextAsJson(Newtonsoft.Json.JsonConvert.SerializeObject(model));
			}
			catch (Exception error)
			{
				var response = new Response();
				response.StatusCode = HttpStatusCode.InternalServerError;
				response.ReasonPhrase = error.Message;
				response.ContentType = "text/plain";
				return response;
			}
		}

		/// <summary>
		/// For example, a BasePath of "/player/" contributes "/player" once its trailing slash is
		/// trimmed.
		/// </summary>
		static public string GetBaseUrl(Request request)
		{
			// A null request gives null instead of throwing.
			if (request == null)
			{
				return null;
			}

			//leave off the ending forward slash, because the front-end will add that when needed
			return request.Url.SiteBase + request.Url.BasePath.TrimEnd('/');
		}

		#region Declarations
		protected void RebuildCache()
		{
			// Replaces the cache with a new MediaCache built from the current flow URL, so a
			// changed FlowUrl setting only takes effect after this call.
			_cache = new MediaCache(Settings.FlowSettings.FlowUrl);
		}
		#endregion  // END Declarations Region

    }

}
