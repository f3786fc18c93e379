/*
 * Reads the key, value, type and mediaID rows for one record from a tag table and adds each row as
 * a typed entry to a dynamic object's backing dictionary, then returns that same object.
 * AddDynamicField chooses the conversion from the row's type string: numbers become doubles,
 * booleans become bools, dates become wrapped DateTimes, and media rows are resolved through
 * GetMedia. Untyped values that look like URLs or media file names become media nodes whose paths
 * are built from format helpers. WrapValue tags dates and booleans with a type name. Separate
 * helpers probe a URL's content type with a HEAD request and map a MIME type to a file extension.
 */
namespace SuperTicker.PlayerServer.Core
{
    #region Namespaces
    using Nancy;
    using Nancy.Helpers;
    using NormeVex;
    using NormeVex.SqlDataTools;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BLSoft;
    using System.Net;
    #endregion

    internal abstract partial class BaseHandler : ITypeHandler
    {
        #region Methods

        /// <summary>
        /// Fills root's BackingStore in place and returns the same root. setId is passed down so
        /// that bare media file names can be resolved against a project.
        /// </summary>
        protected dynamic GetDynamicFields(CustomDynamic root,
            Request request,
            DataInstance db,
            string tagTable,
            string referenceField,
            long recordId,
            long? setId = null)
        {
            var parent = root.BackingStore;

            //-- check for dynamic fields

            string _tagq = string.Format("SELECT `key`, value, type, mediaID FROM {0} WHERE {1}" +
                                         "=@recordId ORDER BY `key`", tagTable, referenceField);
            // Only recordId is bound as a parameter, while tagTable and referenceField are
            // formatted into the statement text. Rows arrive sorted by key, so when two keys
            // differ only in case, the first one in that order is kept.
            foreach (var fdr in db.QuerySet(_tagq,
                new Tuple<string, object>("@recordId", recordId)))
            {
                // No asset list is collected here, so null is passed on to GetMedia.
                AddDynamicField(request,
                    db,
                    parent,
                    fdr.key,
                    fdr.value,
                    fdr.type,
                    null,
                    fdr.mediaID,
                    setId);
            }

            return root;
        }

        /// <summary>
        /// Adds at most one entry under the lowercased key, or nothing at all. Errors are logged
        /// rather than thrown, so one bad row does not stop the caller's loop.
        /// </summary>
        protected static void AddDynamicField(Request request,
            DataInstance db,
            IDictionary<string, object> parent,
            string key,
            string value,
            string type,
            List<string> assetList,
            long? mediaId = null,
            long? setId = null)
        {
            // A null value adds no key, so the field is absent rather than present with a null
            // value.
            if (value == null)
            {
                return;
            }

            try
            {
                // Keys are lowercased, so "Title" and "title" collide; the later one is skipped
                // and the first value stays.
                var safeKey = key.ToLower();
                if (parent.ContainsKey(safeKey))
                {
                    // Field is already in the dictionary
                }
                else if (string.Equals(type, "number", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        // An empty or whitespace number becomes the integer 0, not a double.
                        parent.Add(safeKey, 0);
                    }
                    else
                    {
                        double doubleValue;
                        // Parsing uses the current culture, so "3.5" gives 3.5 only where '.' is
                        // the decimal separator; otherwise the raw string is kept.
                        if (double.TryParse(value, out doubleValue))
                        {
                            parent.Add(safeKey, doubleValue);
                        }
                        else
                        {
                            // Fall back, keep the original value, even if that will create an XML schema problem.
                            // We ought to know when data is 'wrong' e.g. if the wrong data is linked to a field, so
                            // we can try to correct it by manipulating it on the client side.
                            parent.Add(safeKey, value);
                        }
                    }
                }
                else if (string.Equals(type, "boolean", StringComparison.InvariantCultureIgnoreCase))
                {
                    // "0", "", "false" and "Fred" give false; "1", "no", "true" and " " (a space)
                    // give true.
                    if (string.Equals(value, "0") || string.Equals(value, "") ||
                        value.StartsWith("F", StringComparison.InvariantCultureIgnoreCase))
                    {
                        parent.Add(safeKey, false);
                    }
                    else
                    {
                        parent.Add(safeKey, true);
                    }
                }
                else if (string.Equals(type, "date", StringComparison.InvariantCultureIgnoreCase))
                {
                    DateTime dateVal;
                    // Uses culture-dependent parsing; a parsed date is wrapped and tagged "date",
                    // and an unparsable one is kept as the raw string.
                    if (DateTime.TryParse(value, out dateVal))
                    {
                        parent.Add(safeKey, WrapValue(dateVal));
                    }
                    else
                    {
                        parent.Add(safeKey, value);
                    }
                }
                else if (string.Equals(type, "media", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For media rows the value string is ignored. If there is no mediaId, or
                    // GetMedia returns null, no key is added.
                    if (mediaId != null)
                    {

                        var media = GetMedia(request, db, mediaId, assetList);
                        if (media != null)
                        {
                            parent.Add(safeKey, media);
                        }
                    }
                }
                    // URL
                else if (value != null && (value.StartsWith("http://") || value.StartsWith("https://")))
                {
                    var urlMedia = GetUrlMedia(request, 0L, value);
                    if (urlMedia != null)
                    {
                        parent.Add(safeKey, urlMedia);
                    }
                }
                else if (value != null && IsMedia(value) && setId.HasValue)
                {
                    // Only used when a setId is supplied; without one, a file name such as
                    // "clip.mp4" is stored as a plain string.
                    var localMedia = GetLocalMedia(request, db, 0L, setId.Value, value);
                    if (localMedia != null)
                    {
                        parent.Add(safeKey, localMedia);
                    }
                }
                else
                {
                    parent.Add(safeKey, value);
                }
            }
            catch (Exception ex)
            {
                // A null key also lands here, through ToLower, and is only logged.
                ErrorLog.Log("AddDynamicField", ex);
            }
        }

        /// <summary>
        /// Only DateTime and bool values are tagged; a double is returned unwrapped even though a
        /// number format exists.
        /// </summary>
        public static object WrapValue(object value)
        {
            if (value == null)
            {
                return null;
            }

            var valueType = value.GetType();
            if (valueType == typeof(DateTime))
            {
                return WrapValue(value, ValueFormat.DateFormat);
            }
            if (valueType == typeof(bool))
            {
                return WrapValue(value, ValueFormat.BooleanFormat);
            }
            return value;
        }

        public static object WrapValue(object value, ValueFormat format)
        {
            // StringFormat and any other format value return the input unchanged.
            switch (format)
            {
                case ValueFormat.DateFormat:
                    return new TypeWrapper<object, string>(value, "date");
                case ValueFormat.NumberFormat:
                    return new TypeWrapper<object, string>(value, "number");
                case ValueFormat.BooleanFormat:
                    return new TypeWrapper<object, string>(value, "boolean");
                case ValueFormat.StringFormat:
                    return value;
                default:
                    return value;
            }
        }

        protected static dynamic GetUrlMedia(Request request, long id, string url)
        {
            dynamic mediaNode = new CustomDynamic();
            mediaNode.id = id;
            // The URL is URL-encoded before it fills the format's {0} placeholder.
            mediaNode.path = string.Format(GetUrlMediaFormat(request), HttpUtility.UrlEncode(url));

            return mediaNode;
        }

        protected static dynamic GetByteArrayMedia(Request request, string varName, long id, Int64 subtopicId)
        {
            dynamic mediaNode = new CustomDynamic();
            mediaNode.id = id;
            // The format receives varName as {0}, subtopicId as {1} and id as {2}.
            mediaNode.path = string.Format(GetByteArrayMediaFormat(request), varName, subtopicId, id);

            return mediaNode;
        }

        protected static dynamic GetLocalMedia(Request request, DataInstance db, long id, long setId, string filename)
        {
            // The project path is looked up from setId on every call.
            var projectPath = GetProjectPathFromRundown(db, setId);
            dynamic mediaNode = new CustomDynamic();
            mediaNode.id = id;
            mediaNode.path = string.Format(GetClientPathFormat(request, projectPath), filename);
            // The raw file name is kept in local alongside the formatted path.
            mediaNode.local = filename;

            return mediaNode;
        }

        protected static bool IsMedia(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            var videoFileTypes = new[] { "mp4", "avi", "mpg", "mov", "webm", "flv" };
            var imageFileTypes = new[] { "bmp", "gif", "img", "jpe", "jpg", "jpeg", "pbm", "png" };

            // Matches the extension anywhere in the name and is case-sensitive: "a.jpg.txt" is
            // true and "clip.MP4" is false. "x.jpeg" also matches "jpe".
            return imageFileTypes.Any(x => fileName.Contains(string.Format(".{0}", x))) ||
                   videoFileTypes.Any(x => fileName.Contains(string.Format(".{0}", x)));
        }

        protected string GetMimeType(string url)
        {
            string mimeType = "";
            try
            {
                //create a HttpWebRequest object to connet to the url
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                if (request != null)
                {
                    // A HEAD request fetches only the headers, so only ContentType is read and no
                    // body is downloaded.
                    request.Method = "HEAD";
                    request.UserAgent = "Chameleon/1.0";

                    //get an HttpWebResponse object to connect to the url
                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                    if (response != null)
                    {
                        //Get the mime-type
                        mimeType = response.ContentType;
                        // The response is closed only when the cast succeeds and the request
                        // returns normally.
                        response.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure, such as an invalid URL or a network error, the empty string is
                // returned.
                ErrorLog.Log("GetMimeType", ex);
            }

            return mimeType;
        }

        protected string GetFormatFromMimeType(string mimeType)
        {
            //returns the file extension from the mime-type
            var fileFormat = string.Empty;

            // Matching is exact and case-sensitive, so "image/jpeg; charset=x" or "IMAGE/PNG"
            // yield an empty string, as any unlisted type does. "image/jpeg" gives "jpeg", not
            // "jpg".
            switch (mimeType)
            {
                case "image/jpeg":
                    fileFormat = "jpeg";
                    break;

                case "image/png":
                    fileFormat = "png";
                    break;

                case "image/gif":
                    fileFormat = "gif";
                    break;

                case "image/tiff":
                    fileFormat = "tiff";
                    break;

                case "image/bmp":
                    fileFormat = "bmp";
                    break;

                case "image/tga":
                    fileFormat = "tga";
                    break;

                case "video/avi":
                    fileFormat = "avi";
                    break;

                case "video/mpeg":
                    fileFormat = "mpeg";
                    break;

                case "video/quicktime":
                    fileFormat = "mov";
                    break;

                case "video/mp4":
                    fileFormat = "mp4";
                    break;

                default:
                    mimeType = string.Empty;
                    break;
            }

            return fileFormat;
        }

        #endregion
    }
}
