/*
 * Resolves a rundown set's project name from the database and builds media entries, possibly
 * pointing at a client-supplied file, adding each resolved path to the caller's asset list.
 */
using System.Collections.Generic;
using System.IO;

using NormeVex;
using NormeVex.SqlDataTools;

using Microsoft.CSharp.RuntimeBinder;

using Nancy.Extensions;
namespace SuperTicker.PlayerServer.Core
{
	abstract partial class BaseHandler : ITypeHandler
	{
		protected virtual List<dynamic> ProcessResultSet(DataInstance db, int baseIndex, dynamic context, List<dynamic> records, List<string> assetList, long total)
		{
			// Default does no processing and returns null; subclasses override.
			return null;
		}

		protected virtual void CustomizeContext(DataInstance db,
												InternalContentRequest contentRequest,
												CustomDynamic context)
		{
		}

		/// <summary>
		/// Reads the object's dynamic BackingStore, so the runtime binder throws if obj has none.
		/// </summary>
		protected static bool HasProperty(object obj, string name) => ((dynamic)obj).BackingStore.ContainsKey(name);

		protected static string GetProjectPathFromRundown(DataInstance db, long setId)
		{
			dynamic record = db.QuerySingle<dynamic>(
				@"select P.path from rundown_set S
							inner join project P ON P.ID=S.projectID
							where S.ID=@setId",
				"@setId", setId);
			// Keeps only the bare file name, e.g. "shows/news.prj" gives "news"; no matching set
			// gives null.
			return record == null ? null : Path.GetFileNameWithoutExtension(record.path);
		}

		protected dynamic GetMedia(Nancy.Request request, DataInstance db, long? mediaId, long setId, string clientPathAlternate, List<string> assetList)
		{
			dynamic media = GetMedia(request, db, mediaId, null);
			string projectPath = GetProjectPathFromRundown(db, setId);
			// Without stored media, the alternate alone creates an entry; with stored media, path
			// changes only if the file exists under the project folder.
			if(media == null && clientPathAlternate != null)
			{
				media = new CustomDynamic();
				media.path = string.Format(GetClientPathFormat(request, projectPath), clientPathAlternate);
				media.local = clientPathAlternate;
			}
			else if(clientPathAlternate != null)
			{
				if(File.Exists(Path.Combine(InstanceData.ProjectFolder, projectPath, clientPathAlternate)))
				{
					media.path = string.Format(GetClientPathFormat(request, projectPath), clientPathAlternate);
				}
				media.local = clientPathAlternate;
			}

			if(media?.path != null)
				assetList.Add(media.path);
			return media;
		}
	}
}
