/*
 * Serves project data and project resource files to HTTP requests, and forwards a posted as-run
 * report to the service callback. GetManualProjectData reads the id query value and passes it to
 * GetProjectData, which reads "<ProjectFolder>/<name>/<name>.json"; for example, id "show.proj"
 * reads "show/show.json". GetResourceFile resolves relative paths against the project folder and
 * streams a file only when its full path lies inside that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Chameleon.API;
using Newtonsoft.Json;
using Nancy;
using Nancy.Responses;

namespace SuperTicker.PlayerServer.Core
{
  public partial class Instance : IDisposable
  {
    public Response GetManualProjectData(Request request)
    {
      if (request.Query.id == null)
      {
        return new Response()
        {
          StatusCode = HttpStatusCode.NoContent
        };
      }
      string assetId = request.Query.id;
      var projectData = GetProjectData(assetId);
      // A missing data file yields an empty JSON object rather than an error status.
      return projectData != null ? ReturnTextAsJson(projectData) : ReturnObjectAsJson(new { });
    }

    public Response GetResourceFile(Request request)
    {
      if (request.Query.path == null)
      {
        return new Response()
        {
          StatusCode = HttpStatusCode.NoContent
        };
      }
      string path = request.Query.path;
      path = path.Replace('/', '\\');
      // check filename
      string fileName = path;
      if (!Path.IsPathRooted(fileName))
      {
        fileName = Path.Combine(Settings.PlayerSettings.ProjectFolder, fileName);
      }
      // Only files inside the project folder are served.
      char separator = Path.DirectorySeparatorChar;
      // The trailing separator stops a sibling such as "Projects2" from matching the folder
      // "Projects".
      string folder = Path.GetFullPath(Settings.PlayerSettings.ProjectFolder.Replace('\\', separator)).TrimEnd(separator) + separator;
      if (Path.GetFullPath(fileName.Replace('\\', separator)).StartsWith(folder, StringComparison.OrdinalIgnoreCase) && File.Exists(fileName))
      {
        // The file is opened only when the response is written, and it is opened read-only.
        return new StreamResponse(() => new FileStream(fileName, FileMode.Open, FileAccess.Read), MimeTypes.GetMimeType(fileName));
      }
      return new Response()
      {
        StatusCode = HttpStatusCode.NoContent
      };
    }

    /// <summary>
    /// Gets a list of the already loaded projects.
    /// </summary>
    public List<string> LoadedProjects { get; set; }
    /// <summary>
    /// Gets a list of the already loaded graphics along with the project they are loaded in and tags and references
    /// </summary>
    public List<Tuple<string, string, IDictionary<string, TagData>, IDictionary<string, string>, bool>> LoadedGraphics { get; set; }

    public string GetProjectData(string projectFile)
    {
      string folder = Settings.PlayerSettings.ProjectFolder;
      // Only the bare name is used, so any directory part or extension in the id is dropped.
      string fileName = Path.GetFileNameWithoutExtension(projectFile);
      if (fileName == null)
      {
        return null;
      }
      string dataFilename = Path.Combine(folder, fileName, $"{fileName}.json");
      if (!File.Exists(dataFilename))
      {
        return null;
      }
      return File.ReadAllText(dataFilename);
    }

    public Response SnipeDone(Request request)
    {
      using (StreamReader reader = new StreamReader(request.Body))
      {
        // The body is rewound so the whole payload is read, whatever its current position.
        request.Body.Seek(0, SeekOrigin.Begin);
        dynamic data = JsonConvert.DeserializeObject(reader.ReadToEnd());
        var asRunReport = data.bugSnipeAssetName.Value;

        service.Callback.AsRunReport(asRunReport);
      }
      return Response.NoBody;
    }
  }
}
