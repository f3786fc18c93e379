/*
 * Serves media and promo art for Nancy requests. With no id query parameter, each handler returns
 * JSON metadata for its whole table. With an id, it streams that row's binary column as
 * octet-stream. Media blobs go through the shared _cache, keyed by the id text and checked with
 * the request timestamp, while promo art is read from the database on every call.
 */
using Nancy;
using Nancy.Responses;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using NormeVex.SqlDataTools;
using NormeVex;

namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance : IDisposable
    {
        public async Task<Response> GetMediaAsync(Request request)
        {
            // Runs the synchronous handler on the thread pool so the database read does not block
            // the caller.
            return await Task.Run(() => GetMedia(request));
        }

        public Response GetMedia(Request request)
        {
            using (DataInstance dataInst = GetDataInstance())
            {
                byte[] data = null;

                // Nancy converts the returned JSON string into a Response implicitly.
                if (request.Query.id == null)
                    return JsonConvert.SerializeObject(
                        dataInst.QuerySet("SELECT ID, name, ext, width, height, duration, `loop`, lastModified FROM media"));

                long mediaId = request.Query.id;
                DateTime timestamp = request.Query.timestamp;

                // On a miss the blob is queried and cached, so later requests for that id can skip
                // the query.
                if (_cache.TryGetItem(mediaId.ToString(), timestamp, out data) == false)
                {
                    dynamic medium = dataInst.QuerySingle<object>(@"SELECT media FROM media WHERE ID=@mediaId", "@mediaId", mediaId);

                    if (medium != null)
                    {
                        data = medium.media;
                        _cache.Add(mediaId.ToString(), data);
                    }
                }

                if (data != null)
                    return new StreamResponse(() => new MemoryStream(data, false), "application/octet-stream");
            }

            // Null is returned when no row matched the id.
            return null;
        }

        public Response GetPromoArt(Request request)
        {
            using (DataInstance dataInst = GetDataInstance())
            {
                if (request.Query.id == null)
                    return JsonConvert.SerializeObject(
                        dataInst.QuerySet("SELECT ID as id, fileName as name, width, height FROM promo_art"));

                long promoId = request.Query.id;

                dynamic promo = dataInst.QuerySingle<object>(@"SELECT art FROM promo_art WHERE ID=@promoId", "@promoId", promoId);

                if (promo != null && promo.art != null)
                    return new StreamResponse(() => new MemoryStream(promo.art, false), "application/octet-stream");
            }

            return null;
        }
    }
}
