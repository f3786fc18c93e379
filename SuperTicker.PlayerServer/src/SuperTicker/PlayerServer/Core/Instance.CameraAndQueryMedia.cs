using Chameleon.API;
using NormeVex;
using NormeVex.SqlDataTools;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
namespace SuperTicker.PlayerServer.Core
{
  public partial class Instance : IDisposable
  {
    public Nancy.Response GetCameraFeed(Nancy.Request request)
    {
      // A null return means no traffic entry or no camera feed name was found.
      using (var dataInstance = GetDataInstance())
      {
        // Get the traffic id from the query string
        var trafficId = (long) request.Query.id;
        // Get the camera feed name
        var camera = dataInstance.QuerySingle<dynamic>("SELECT cameraFeedName FROM traffic WHERE ID=@trafficId", "@trafficId", trafficId);

        // If the camera is null then exit out!
        if (camera == null || string.IsNullOrEmpty(camera.cameraFeedName))
          return null;

        // This will hold the mime type of the file
        var mimeType = string.Empty;

        // Load the image
        var byteArr = ImageLoader.LoadUrlToByteArray(camera.cameraFeedName, null, null, out mimeType);
        
        // The stream factory hands out a fresh read-only stream over the same bytes on each call.
        // A missing mime type falls back to application/octet-stream.
        return new Nancy.Responses.StreamResponse(() => new MemoryStream(byteArr, false), !string.IsNullOrEmpty(mimeType) ? mimeType : "application/octet-stream");
      }
    }

    public Nancy.Response GetQueryMedia(Nancy.Request request)
    {
      using (var dataInstance = GetDataInstance())
      {
        // Get a copy of the query ID from the query string
        var id = (long)request.Query.subtopicId;

        // Get a copy of the query row from the database!
        var queryRow = (int)(request.Query.id - 1);
        // The stored query text is loaded into @qry, then prepared and run as a statement.
        // queryRow picks a zero-based row, so id=1 in the query string selects the first row.
        var sql = dataInstance.QuerySingle<dynamic>(@"SELECT Q.query INTO @qry FROM query Q WHERE Q.ID = @queryId; 
                    PREPARE qryStmt FROM @qry;
                    EXECUTE qryStmt;
                    DEALLOCATE PREPARE qryStmt", "@queryId", id, queryRow);

        // Get the variable name
        string varName = request.Query.varName;

        // Make sure we have some SQL first!
        if (sql == null)
          return null;

        // Make sure we have a varname
        if (sql[varName] == null)
          return null;

        // Use the raw bytes of the column
        var byteArr = sql[varName];

        // The byte array is taken straight from the named column. A query that has no such column,
        // or a null value in it, returns null before this line. A row index past the end of the
        // results also makes sql null.
        return new Nancy.Responses.StreamResponse(() => new MemoryStream(byteArr, false), "application/octet-stream");
      }
    }
  }
}
