/*
 * Turns one dynamic show record into a dynamic response object with optional nested rundown and
 * project entries, each linking to an API path built on the request's base URL. Record members
 * that may be absent are read inside RuntimeBinderException catches, so the missing field is
 * skipped without failing the call.
 */
using Microsoft.CSharp.RuntimeBinder;
using NormeVex;
using NormeVex.SqlDataTools;
using System;

namespace SuperTicker.PlayerServer.Core
{    
	public partial class Instance : IDisposable
	{
        public static object WrapShow(DataInstance db, int index, dynamic record, dynamic context)
        {
            dynamic result = new CustomDynamic();

            dynamic baseUrl = GetBaseUrl(context.request);

            // If the record has no showId or showCode member, the catch leaves that property unset
            // on the result.
            try { result.id = record.showId; } catch (RuntimeBinderException) { }
            try { result.code = record.showCode; } catch (RuntimeBinderException) { }
            result.name = record.showName;
            // A rundown entry is added only when setId is non-null; for example, setId 7 gives the
            // href "{base}/api/rundown?id=7".
            if (record.setId != null)
            {
                result.rundown = new
                {
                    id = record.setId,
                    name = record.rundownName,
                    href = string.Format("{0}/api/rundown?id={1}", baseUrl, record.setId)
                };
            }
            if (record.projectId != null)
            {
                // The object casts keep string.Format statically bound, so href is a plain string.
                // The showId and showCode query parameters are appended only when the record has
                // those members.
                string href = string.Format("{0}/api/project?id={1}", (object)baseUrl, (object)record.projectId);
                try { href = href + string.Format("&showId={0}", (object)record.showId); } catch (RuntimeBinderException) { }
                try { href = href + string.Format("&showCode={0}", (object)record.showCode); } catch (RuntimeBinderException) { }
                result.project = new
                {
                    id = record.projectId,
                    name = record.projectName,
                    path = record.projectPath,
                    details = record.projectDetails,
                    href
                };
            }
            return result;
        }
	}
}
