/*
 * Serves stored image bytes as HTTP responses: each handler reads a numeric id from the query
 * string, fetches one row by that id and streams its binary column as octet-stream, or returns
 * early when the row or column is absent.
 */
using Nancy;
using Nancy.Responses;
using NormeVex.SqlDataTools;
using System;
using System.IO;

namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance : IDisposable
    {
    	public Response GetAvatar(Request request)
        {
            using (var db = GetDataInstance())
            {
                var tweetId = (long)request.Query.id;
                // QuerySingle yields null when no tweet matches, which the check below covers.
                dynamic data = db.QuerySingle<dynamic>("SELECT avatar, avatarUrl FROM tweet WHERE ID=@tweetId", "@tweetId", tweetId);

                if (data == null || data.avatar == null) {
                    return Response.NoBody;
                }

                // The stream factory runs only when Nancy writes the body, after db is disposed,
                // so it reads only the bytes already captured in data, opened read-only.
                return new StreamResponse(() => new MemoryStream(data.avatar, false), "application/octet-stream");
            }
        }

        public Response GetFbUserImage(Request request)
        {
            using (var db = GetDataInstance())
            {
                var userId = (long)request.Query.id;
                dynamic data = db.QuerySingle<dynamic>("SELECT picture, pictureUrl FROM fb_user WHERE ID=@userId", "@userId", userId);

                if (data == null || data.picture == null) {
                    // Unlike GetAvatar, a missing user or picture returns null instead of an empty
                    // response.
                    return null;
                }

                // The lambda captures data, so the picture bytes outlive the disposed db.
                return new StreamResponse(() => new MemoryStream(data.picture, false), "application/octet-stream");
            }
        }
    }
}
