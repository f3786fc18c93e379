// Stand-in for the Nancy web framework: the self host, on System.Net.HttpListener.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy.Hosting.Self
{
    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
    }

    public class HostConfiguration
    {
        public UrlReservations UrlReservations { get; set; } = new UrlReservations();
    }

    /// <summary>
    /// Listens on the base URIs ("localhost" means every interface, as in Nancy) and answers each
    /// request on its own task: the bootstrapper's static content conventions first, then the
    /// routes of the NancyModule classes of the loaded assemblies, one module object per request.
    /// The root path (where Views/ is) is the folder of the bootstrapper's assembly.
    /// </summary>
    public class NancyHost : IDisposable
    {
        private readonly DefaultNancyBootstrapper bootstrapper;
        private readonly Uri[] baseUris;
        private HttpListener listener;

        /// <summary>
        /// The configuration is ignored in this stub, so UrlReservations.CreateAutomatically has no
        /// effect; in Nancy it lets the host add URL reservations when the listener is refused its
        /// prefix.
        /// </summary>
        public NancyHost(DefaultNancyBootstrapper bootstrapper, HostConfiguration configuration, params Uri[] baseUris)
        {
            this.bootstrapper = bootstrapper;
            this.baseUris = baseUris;
        }

        public void Start()
        {
            bootstrapper.Initialise();
            listener = new HttpListener();
            foreach (var uri in baseUris)
                listener.Prefixes.Add(uri.ToString().Replace("://localhost:", "://+:"));
            listener.Start();
            var running = listener;
            Task.Run(async () =>
            {
                while (running.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await running.GetContextAsync();
                    }
                    catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                    {
                        return;
                    }
                    var _ = Task.Run(() => Answer(context));
                }
            });
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        public void Dispose() => Stop();

        private static Type[] modules;

        private static Type[] Modules => modules ?? (modules = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .Where(t => typeof(NancyModule).IsAssignableFrom(t) && !t.IsAbstract).ToArray());

        private async Task Answer(HttpListenerContext http)
        {
            var raw = http.Request;
            var basePath = baseUris.Select(u => u.AbsolutePath.TrimEnd('/'))
                .Where(b => raw.Url.AbsolutePath.StartsWith(b + "/", StringComparison.OrdinalIgnoreCase) || raw.Url.AbsolutePath.Equals(b, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(b => b.Length).FirstOrDefault() ?? "";
            var body = new MemoryStream();
            raw.InputStream.CopyTo(body);
            body.Position = 0;
            var url = new Url
            {
                Scheme = raw.Url.Scheme,
                HostName = raw.Url.Host,
                Port = raw.Url.Port,
                BasePath = basePath,
                Path = "/" + raw.Url.AbsolutePath.Substring(basePath.Length).TrimStart('/'),
                Query = raw.Url.Query,
            };
            var context = new NancyContext { Request = new Request(raw.HttpMethod, url, body), RootPath = Path.GetDirectoryName(bootstrapper.GetType().Assembly.Location) };
            Response response;
            try
            {
                bootstrapper.ConfigureRequest(context);
                response = bootstrapper.Conventions.StaticContentsConventions.Select(c => c(context, context.RootPath)).FirstOrDefault(r => r != null)
                    ?? await Route(context);
            }
            catch (Exception ex)
            {
                response = new Response { StatusCode = HttpStatusCode.InternalServerError, ContentType = "text/plain", ReasonPhrase = ex.GetType().Name };
            }
            try
            {
                Send(http, response ?? new Response { StatusCode = HttpStatusCode.NotFound });
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is IOException || ex is ObjectDisposedException)
            {
            }
        }

        private static async Task<Response> Route(NancyContext context)
        {
            foreach (var type in Modules)
            {
                var module = (NancyModule)Activator.CreateInstance(type);
                module.Context = context;
                // Routes match only the exact path, and the parameters are always an empty
                // DynamicDictionary, unlike Nancy, which matches patterns such as {id} and fills
                // the parameters from them.
                var route = module.FindRoute(context.Request.Method, context.Request.Path);
                if (route == null)
                    continue;
                object result = await route(new DynamicDictionary(), CancellationToken.None);
                // Only a string or a Response is taken here, and any other result falls through to
                // 404, whereas Nancy hands a returned model to content negotiation.
                return result is string text ? text : result as Response;
            }
            return null;
        }

        private static void Send(HttpListenerContext http, Response response)
        {
            var body = new MemoryStream();
            try
            {
                if (http.Request.HttpMethod != "HEAD")
                    response.Contents(body);
            }
            catch (Exception ex)
            {
                response = new Response { StatusCode = HttpStatusCode.InternalServerError, ContentType = "text/plain", ReasonPhrase = ex.GetType().Name };
                body.SetLength(0);
            }
            var output = http.Response;
            output.StatusCode = (int)response.StatusCode;
            if (response.ReasonPhrase != null)
                output.StatusDescription = response.ReasonPhrase.Replace('\r', ' ').Replace('\n', ' ');
            output.ContentType = response.ContentType;
            foreach (var header in response.Headers)
                output.Headers[header.Key] = header.Value;
            output.ContentLength64 = body.Length;
            body.Position = 0;
            body.CopyTo(output.OutputStream);
            output.Close();
        }
    }
}
