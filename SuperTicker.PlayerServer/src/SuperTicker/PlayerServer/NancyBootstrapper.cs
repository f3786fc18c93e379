/*
 * Extends Nancy's default bootstrapper so that every request gets the shared Instance and so that
 * files on disk are served for two URL prefixes. Requests under /webplayer-scripts/ are mapped
 * into the folder that holds the entry assembly. Requests under /project/ and /projects/ are
 * mapped into the project folder named in the instance's player settings. Both handlers turn away
 * paths with a parent-style segment, found by HasParentSegment. Both return null for any other
 * path, so Nancy goes on to its normal routing.
 */
using BLSoft;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.Responses;
using Nancy.Session;
using Nancy.TinyIoc;
using SuperTicker.PlayerServer.Core;
using System;
using System.IO;
using System.Reflection;

namespace SuperTicker.PlayerServer
{
    // http://www.nancyfx.org/2017/02/05/serving-static-content-based-on-host.html
    public class NancyBootstrapper : DefaultNancyBootstrapper
    {
        /// <summary>
        /// Held by ProjectFolderResponse, so only one request at a time resolves a project path and
        /// builds its response.
        /// </summary>
        object objLock = new object();

        public NancyBootstrapper(Instance instance)
        {
            this.instance = instance;
        }

        protected override void ConfigureRequestContainer(TinyIoCContainer container, NancyContext context)
        {
            // Runs for each request; modules read the shared instance back from context.Items
            // under the key "instance".
            context.Items["instance"] = instance;
        }

        private Instance instance { get; set; }

        protected override void ConfigureConventions(NancyConventions nancyConventions)
        {
            base.ConfigureConventions(nancyConventions);

            // Added after the base conventions; the script prefix is checked before the project
            // prefixes, and each handler returns null when the path is not its own.
            nancyConventions.StaticContentsConventions.Add(ScriptFolderResponse);
            nancyConventions.StaticContentsConventions.Add(ProjectFolderResponse);
        }

        public static string DebugScriptFolder 
        { 
            get; 
            set; 
        } = @"..\..\..\PlayerCore\";

        protected Response ScriptFolderResponse(NancyContext context, string rootPath)
        {
            try
            {
                var path = context.Request.Path;

                // This prefix match is case-sensitive, unlike the project prefixes.
                if (path.StartsWith("/webplayer-scripts/"))
                {
                    if (HasParentSegment(path))
                    {
                        ErrorLog.Log(ErrorLogType.Error, string.Format("Could not load script: {0}", path));
                        return null;
                    }

                    var mime = Nancy.MimeTypes.GetMimeType(path);
                    var installFolder = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                    // The leading slash is trimmed and the slashes become backslashes, so
                    // "/webplayer-scripts/app.js" becomes "<install
                    // folder>\webplayer-scripts\app.js".
                    var localPath = Path.Combine(installFolder.FullName, path.TrimStart(new char[] { '/' }).Replace('/', '\\'));

                    ErrorLog.Log(ErrorLogType.ExtraDebugging, string.Format("Mapped resource: {0}", localPath));

                    if (File.Exists(localPath))
                    {
                        // The file is opened only when Nancy writes the response, and every script
                        // is sent as JavaScript whatever its extension.
                        return new StreamResponse(
                            () => new FileStream(localPath, FileMode.Open, FileAccess.Read),
                            "application/javascript");
                    }
                    else
                    {
                        ErrorLog.Log(ErrorLogType.Error, string.Format("Could not load script: {0}", localPath));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log("ScriptFolder", ex);
            }

            // Reached for another prefix, a missing file or a caught exception, which leaves the
            // request to later conventions or routing.
            return null;
        }

        public static string GetLocalProjectFolder(string desiredPath)
        {
            var localpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            localpath = Path.Combine(localpath, "Elrofen Lake");
            localpath = Path.Combine(localpath, Utilities.ProductName);

            // A null or empty setting keeps the default folder. A rooted path such as "D:\Media"
            // replaces it. A relative path such as "Media" is appended below the product folder.
            if (!string.IsNullOrEmpty(desiredPath))
            {
                if (Path.IsPathRooted(desiredPath))
                    localpath = desiredPath;
                else
                    localpath = Path.Combine(localpath, desiredPath);
            }

            return localpath;
        }

        protected Response ProjectFolderResponse(NancyContext context, string rootPath)
        {
            var path = context.Request.Path;

            // Both prefixes are matched without regard to case.
            if (path.StartsWith("/project/", StringComparison.CurrentCultureIgnoreCase) || path.StartsWith("/projects/", StringComparison.CurrentCultureIgnoreCase))
            {
                lock (objLock)
                {
                    var localpath = GetLocalProjectFolder(instance.Settings.PlayerSettings.ProjectFolder);
                    // The lowercased extension of the request path picks the video branch; any
                    // other file, images included, takes the other branch.
                    var ext = Path.GetExtension(path).ToLower();

                    // Both prefixes are dropped up to their closing slash: "/project/x.mp4" and
                    // "/projects/x.mp4" both become "/x.mp4", with the leading slash kept.
                    var requested = path.Substring(path.IndexOf('/', 1));

                    if (HasParentSegment(requested))
                    {
                        return new Response()
                        {
                            StatusCode = HttpStatusCode.NotFound
                        };
                    }

                    // Plain concatenation, not Path.Combine: the request keeps its leading slash.
                    var localPath = localpath + requested.Replace('/', '\\');

                    if (ext == ".mp4" || ext == ".avi" || ext == ".mpg" || ext == ".mov" || ext == ".webm" || ext == ".flv")
                    {
                        return ReturnVideo(localPath);
                    }
                    else
                    {
                        return ReturnImage(localPath);
                    }
                }
            }

            return null;
        }

        private static bool HasParentSegment(string requestPath)
        {
            foreach (var segment in requestPath.Split('/', '\\'))
            {
                var name = segment.Trim();
                // Both slash kinds are split on. A segment counts as parent-style when, after
                // trimming spaces, it has two or more characters and all of them are dots: ".."
                // and "..." match, while "." and "a.." do not.
                if (name.Length > 1 && name.Trim('.').Length == 0)
                    return true;
            }

            return false;
        }

        private Response ReturnImage(string localPath)
        {
            // Images and videos get the same streamed response, so both branches of
            // ProjectFolderResponse behave alike.
            return ReturnVideo(localPath);
        }

        private Response ReturnVideo(string localPath)
        {
            if (File.Exists(localPath))
            {
                var ext = Path.GetExtension(localPath);
                var mime = Nancy.MimeTypes.GetMimeType(localPath);

                var response = new StreamResponse(
                    () => new FileStream(localPath, FileMode.Open, FileAccess.Read),
                    mime);

                // Marks the response as a download named after the local path.
                return response.AsAttachment(localPath, null);
            }
            else
            {
                // A missing project file gets a 404 instead of null, so no later convention or
                // route is tried.
                return new Response()
                {
                    StatusCode = HttpStatusCode.NotFound
                };
            }
        }
    }
}
