// Stand-in for the Flow server, which is another program and not part of this project.
// It serves the preferences and checks credentials from a plain key=value file:
//   mono Flow.exe PORT FILE
// GET  /preferences                 -> every "key=value" line of FILE whose key does not start with "user."
// POST /validate (user=..&password=..) -> "true" when FILE has the line "user.NAME=PASSWORD", else "false"
// The file is read again on every request.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Flow
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var file = args[1];
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[0])}/");
            listener.Start();
            Console.WriteLine($"Flow stand-in on {listener.Prefixes.First()} serving {file}");
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                var lines = File.ReadAllLines(file).Where(l => l.Contains('=')).ToList();
                string answer;
                switch (context.Request.Url.AbsolutePath.TrimEnd('/'))
                {
                    case "/preferences":
                        answer = string.Join("\n", lines.Where(l => !l.StartsWith("user.")));
                        break;
                    case "/validate":
                        var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                        answer = lines.Contains($"user.{form["user"]}={form["password"]}") ? "true" : "false";
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        answer = "";
                        break;
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
