// Stand-in for the Nancy web framework: modules, their routes, the request context and views.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy
{
    public class NancyContext
    {
        public Request Request { get; set; }
        public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
        internal string RootPath { get; set; }
    }

    /// <summary>
    /// Routes of one HTTP method: Get["/path"] = parameters => ..., or Get["/path", true] = async (parameters, ct) => ...
    /// </summary>
    public class RouteBuilder
    {
        internal readonly Dictionary<string, Func<dynamic, CancellationToken, Task<dynamic>>> Routes =
            new Dictionary<string, Func<dynamic, CancellationToken, Task<dynamic>>>(StringComparer.OrdinalIgnoreCase);

        internal static string Normalize(string path) => "/" + path.Trim('/');

        public Func<dynamic, dynamic> this[string path]
        {
            set => Routes[Normalize(path)] = (parameters, ct) => Task.FromResult<dynamic>(value(parameters));
        }

        public Func<dynamic, CancellationToken, Task<dynamic>> this[string path, bool runAsync]
        {
            set => Routes[Normalize(path)] = value;
        }
    }

    /// <summary>
    /// Renders Views/{name}.html under the program's folder: @Model.Name and @ViewBag.Name markers
    /// take the model's property, or the entry of the model's ViewBag, with that name.
    /// </summary>
    public class ViewRenderer
    {
        private readonly NancyModule module;

        internal ViewRenderer(NancyModule module)
        {
            this.module = module;
        }

        public Response this[string viewName, object model]
        {
            get
            {
                var file = Path.Combine(module.Context.RootPath, "Views", viewName + ".html");
                // A missing view gives 404 in this stub, unlike Nancy, which throws
                // ViewNotFoundException.
                if (!File.Exists(file))
                    return new Response { StatusCode = HttpStatusCode.NotFound };
                // Only @Model.Name and @ViewBag.Name markers are filled, with ViewBag read from
                // the model's own property, whereas Nancy's Super Simple View Engine uses the
                // context's ViewBag and also handles @Each, @If and partials.
                var viewBag = model?.GetType().GetProperty("ViewBag")?.GetValue(model) as DynamicDictionary;
                return Regex.Replace(File.ReadAllText(file), @"@(Model|ViewBag)\.(\w+)", m =>
                {
                    var name = m.Groups[2].Value;
                    if (m.Groups[1].Value == "ViewBag")
                        return viewBag == null ? "" : (string)viewBag[name];
                    return model?.GetType().GetProperty(name)?.GetValue(model)?.ToString() ?? "";
                });
            }
        }
    }

    public abstract class NancyModule
    {
        protected NancyModule()
        {
            View = new ViewRenderer(this);
        }

        public RouteBuilder Get { get; } = new RouteBuilder();
        public RouteBuilder Post { get; } = new RouteBuilder();
        public NancyContext Context { get; set; }
        public Request Request => Context?.Request;
        public ViewRenderer View { get; }

        internal Func<dynamic, CancellationToken, Task<dynamic>> FindRoute(string method, string path)
        {
            var routes = method == "POST" ? Post.Routes : method == "GET" || method == "HEAD" ? Get.Routes : null;
            return routes != null && routes.TryGetValue(RouteBuilder.Normalize(path), out var route) ? route : null;
        }
    }
}
