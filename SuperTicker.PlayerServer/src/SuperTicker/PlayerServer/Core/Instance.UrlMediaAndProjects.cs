/*
 * HTTP handlers on a partial Instance class: one fetches a web address and streams its bytes back
 * as binary, the others return project data as JSON. Database-backed handlers open GetDataInstance
 * in a using block, so it is disposed once the response is built. GetManualProjects reads the
 * shared LoadedProjects and LoadedGraphics only under ChameleonService.RegistryLock.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using Chameleon.API;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using Nancy;
using Nancy.Hosting.Self;
using Nancy.Responses;
using NormeVex;
using NormeVex.Automation;
using NormeVex.SqlDataTools;
using DataInstance = NormeVex.SqlDataTools.DataInstance;

namespace SuperTicker.PlayerServer.Core
{
	public partial class Instance : IDisposable
	{
		public static Response GetUrlMedia(Request request)
		{
			// Only web addresses are fetched, as the media URLs in the content are.
			Uri url;
			// Relative strings, unparsable values and schemes such as file fail this check and get
			// 404.
			if (!Uri.TryCreate((string)request.Query.url, UriKind.Absolute, out url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
			{
				return new Response() { StatusCode = Nancy.HttpStatusCode.NotFound };
			}
			dynamic byteArr = ImageLoader.LoadUrlToByteArray(url.AbsoluteUri);
			// The stream factory wraps the fetched bytes in a read-only MemoryStream.
			return new StreamResponse(() => new MemoryStream(byteArr, false), "application/octet-stream");
		}

		public Response GetProject(Request request)
		{
			using (GetDataInstance())
			{
				// Without an id every project is listed; with one, showId and showCode are passed
				// on and may be null.
				if (request.Query.id == null)
				{
					return (dynamic) ReturnObjectAsJson(GetAllProjects(request));
				}
				else
				{
					long? showId = (long?) request.Query.showId;
					string showCode = (string) request.Query.showCode;
					long projectId = (long) request.Query.id;
					return ReturnObjectAsJson(GetProject(request, showId, showCode, projectId));
				}
			}
		}

		public Response GetProjectData(Request request)
		{
			if (request.Query.id == null)
			{
				// A missing id yields 204 rather than an error.
				return new Response() { StatusCode = Nancy.HttpStatusCode.NoContent };
			}

			long id = (long)request.Query.id;

			using (DataInstance dataInstance = GetDataInstance())
			{
				return dataInstance.Query<Response>(
					"SELECT path FROM project WHERE ID=@projectId",
					new[] { new Tuple<string, object>("@projectId", id) },
					0,
					(DataInstance dataInstance_, MySqlDataReader reader, int offset, object context) =>
					{
						// An unknown id and a null result from the path overload both yield an
						// empty JSON object.
						if (!reader.Read())
						{
							return ReturnObjectAsJson(new
							{

							});
						}

						string projectData = GetProjectData(reader.Get<string>(0));

						if (projectData == null)
						{
							return ReturnObjectAsJson(new
							{

							});
						}

						return ReturnTextAsJson(projectData);
					},
					null);
			}
		}

		public Response GetManualProjects(Request request)
		{
			dynamic data = new CustomDynamic();

			lock (ChameleonService.RegistryLock)
			{
				// When no projects are loaded, the response carries only since.
				if (LoadedProjects != null)
				{
					data.projects = LoadedProjects.ToArray();
					string basePath = GetBaseUrl(request);
					// The tuple's five items map to project, graphic, tags, active; tags are
					// converted with this request's base URL.
					data.graphics = LoadedGraphics.Select(x => new { project = x.Item1, graphic = x.Item2, tags = ChameleonService.ConvertTags(x.Item3, x.Item4, basePath), active = x.Item5 }).ToArray();
				}
			}
			// since is commandId minus one, read outside the lock.
			data.since = commandId - 1;


			return ReturnObjectAsJson((dynamic)data);
		}
	}
}
