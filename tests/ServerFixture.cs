/*
 * Sets up the shared environment for the server tests. It rebuilds the test database with the
 * repository's setup script, then writes a config file and starts the Flow process on a free port.
 * It then starts an Instance built by NewSettings on another free port. NewSettings reads FlowUrl,
 * so it works only after Flow has started. Tests reach the database through Sql or Db and the HTTP
 * endpoints through Send or Get; Dispose stops the server, ends Flow and deletes the project
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NormeVex.SqlDataTools;
using SuperTicker.PlayerServer.Core;
using Xunit;

namespace SuperTicker.Tests
{
    /// <summary>
    /// A fresh test database from the shipped schema, the Flow stand-in pointing at it, and a
    /// player server Instance started on a free loopback port. Needs MariaDB running (.ci/run).
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Database = "superticker_test";
        public const string PlayerName = "Test Player";
        /// <summary>
        /// Two directories above the test assembly's folder; the setup script and Flow.exe paths
        /// are built from it.
        /// </summary>
        public static readonly string Repository = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ServerFixture).Assembly.Location), "..", ".."));
        private readonly Process flow;

        public ServerFixture()
        {
            // If the script exits with a non-zero code, the assertion in Run fails the fixture.
            Run("bash", $"\"{Repository}/SuperTicker.PlayerServer/sql/setup-db\" {Database}");
            // Each fixture gets its own temp folder, and Dispose deletes it recursively.
            ProjectFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "st-projects-" + Guid.NewGuid().ToString("N"))).FullName;
            var flowFile = Path.Combine(ProjectFolder, "flow.txt");
            File.WriteAllText(flowFile, $"DBLocation=127.0.0.1\nDBName={Database}\nDBPort=3306\nuser.flow=secret\n");
            var flowPort = FreePort();
            flow = Process.Start(new ProcessStartInfo("mono", $"\"{Repository}/stubs/Flow/bin/Flow.exe\" {flowPort} \"{flowFile}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until Flow writes its first output line, so FlowUrl and the server are not
            // set up before that.
            flow.StandardOutput.ReadLine();
            FlowUrl = $"http://127.0.0.1:{flowPort}/";
            Instance = new Instance(NewSettings(FreePort()), "ST 3.0");
            Assert.True(Instance.Start());
            BaseUrl = $"http://localhost:{Instance.Settings.ServerSettings.Port}/Ticker";
        }

        public string FlowUrl { get; }
        public string ProjectFolder { get; }
        public Instance Instance { get; }
        public string BaseUrl { get; }

        /// <summary>
        /// Tests also call this to build separate settings objects for ValidateDataServer; only the
        /// port changes between calls.
        /// </summary>
        public CoreSettings NewSettings(int port)
        {
            var settings = new CoreSettings();
            settings.Name = "Test";
            settings.FlowSettings.FlowUrl = FlowUrl;
            settings.ServerSettings.Port = port;
            settings.ServerSettings.Endpoint = "Ticker";
            settings.PlayerSettings.Name = PlayerName;
            settings.PlayerSettings.ProjectFolder = ProjectFolder;
            return settings;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, and the listener is stopped so the
            // caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Each call opens a new DataInstance, and the caller must dispose it.
        /// </summary>
        public DataInstance Db() => new DataInstance("127.0.0.1", 3306, "Player", "DB_PASSWORD_PLACEHOLDER", Database);

        /// <summary>Runs a statement with @p0, @p1... parameters; gives the last inserted id.</summary>
        public long Sql(string sql, params object[] values)
        {
            using (var db = Db())
            {
                var parameters = new Tuple<string, object>[values.Length];
                for (int i = 0; i < values.Length; i++)
                    parameters[i] = Tuple.Create("@p" + i, values[i]);
                db.Execute(sql, parameters);
                // Read on the same DataInstance right after the statement, so callers get the id
                // of the row they just inserted.
                return Convert.ToInt64(db.QueryValue("SELECT LAST_INSERT_ID()"));
            }
        }

        public static (int Status, byte[] Body) Send(string url, string method = "GET", string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // The 60 second timeout leaves room for the long wait of the showchange endpoint.
            request.Proxy = null;
            request.Timeout = 60000;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json";
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var memory = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(memory);
                return ((int)response.StatusCode, memory.ToArray());
            }
        }

        /// <summary>
        /// Decodes the body as UTF-8 and ignores the status code.
        /// </summary>
        public string Get(string path) => Encoding.UTF8.GetString(Send(BaseUrl + path).Body);

        public void Dispose()
        {
            Instance.Stop();
            Instance.Dispose();
            // Flow is killed only if it is still running.
            if (!flow.HasExited)
                flow.Kill();
            Directory.Delete(ProjectFolder, true);
        }
    }

    /// <summary>
    /// Every test class marked [Collection("Server")] shares one ServerFixture, which is built
    /// before the first test and disposed after the last; xUnit runs the tests of one collection
    /// one at a time.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
