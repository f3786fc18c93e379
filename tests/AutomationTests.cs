/*
 * Integration tests that drive a running player client instance through its automation inputs and
 * check the results in the renderer's lines of the shared error log. The inputs are a TCP command
 * server the instance hosts, a TCP connection it opens to a listener, and GPI triggers raised on
 * its renderer. Started seeds a played show, lets each test adjust the saved settings, starts the
 * instance and waits for the project to load. Stop turns IP automation off before the usual
 * shutdown. Each assertion reads only log lines written after a mark taken just before the action.
 * Two more tests call the server's API service and its manual long-poll endpoint over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Chameleon.API;
using Newtonsoft.Json.Linq;
using SuperTicker.Player.ClientApp.Model;
using SuperTicker.Player.ClientApp.ViewModel;
using SuperTicker.Player.Common.ViewModel;
using SuperTicker.PlayerServer.Core;
using Xunit;

namespace SuperTicker.Tests
{
    [Collection("Server")]
    public class AutomationTests
    {
        /// <summary>
        /// Shared fixture of the "Server" collection; its database and server instance carry over
        /// between test classes in that collection, so rows added here stay for later tests.
        /// </summary>
        private readonly ServerFixture server;

        public AutomationTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Builds an instance whose current show has a single story, "Automated story". The
        /// configure callback changes the saved settings before the model is built from them. The
        /// log mark is taken before the start, so the "loaded project" wait sees only this
        /// instance's load.
        /// </summary>
        private ClientInstanceModel Started(Action<SdiInstanceSettings> configure)
        {
            ClientTests.PlayedShow(server, "Automated", "Automated story");
            var settings = ViewModelTests.Saved(server);
            configure(settings);
            var mark = ClientTests.LogMark();
            var instance = new ClientInstanceModel(new SdiInstanceSettingsModel(settings));
            // The instance's own server is started before its client, which then loads the current
            // show's project.
            instance.Server.StartServer();
            instance.StartupClient(1);
            ClientTests.WaitForLog(mark, "loaded project");
            // Short pause after the load line before the test begins sending commands.
            Thread.Sleep(300);
            return instance;
        }

        private void Stop(ClientInstanceModel instance)
        {
            // Clearing the flag and then calling UpdateIP lets the backing store act on the
            // disabled IP setting before the rest of the shutdown runs.
            instance.Settings.IPSettings.IsEnabled = false;
            instance.BackingStore.UpdateIP();
            ViewModelTests.Stop(instance);
        }

        /// <summary>
        /// The byte count passed is text.Length, which matches the encoded length because ASCII
        /// encoding always gives one byte per char.
        /// </summary>
        private static void Send(Stream stream, string text) => stream.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);

        /// <summary>
        /// Reads the fixture player's current_theme, the show the show-change command is expected
        /// to update.
        /// </summary>
        private long CurrentShow()
        {
            using (var db = server.Db())
                return Convert.ToInt64(db.QueryValue("SELECT current_theme FROM player WHERE player_name=@p", "@p", ServerFixture.PlayerName));
        }

        [Fact]
        public void EveryCommandSentToTheTcpServerDrivesTheRenderer()
        {
            var port = ServerFixture.FreePort();
            // A second show, with no stories, whose id is the target of the show-by-name command
            // below.
            var other = ClientTests.PlayedShow(server, "Other show");
            var instance = Started(s =>
            {
                s.IPSettings.Enabled = true; s.IPSettings.ServerMode = true; s.IPSettings.Port = port;
                // Appends a shortcut whose text holds '?', a regular expression character, mapped
                // to the Online command, leaving the default shortcuts in place.
                s.AutomationCommands = s.AutomationCommands.Concat(new[] { new CommandShortcut { Command = AutomationCommand.Online, Text = "<on air?>" } }).ToArray();
            });
            try
            {
                // With ServerMode on, the instance listens on the port and the test connects to it
                // as the automation source.
                using (var tcp = new TcpClient("127.0.0.1", port))
                {
                    var stream = tcp.GetStream();
                    var mark = ClientTests.LogMark();
                    Send(stream, "<online>");
                    // WaitForLog returns the newest matching line, which must hold the seeded
                    // story header.
                    Assert.Contains("^story.header=Automated story", ClientTests.WaitForLog(mark, "online on 0/0"));
                    Send(stream, "<offline>");
                    ClientTests.WaitForLog(mark, "offline Crawl");
                    // A command's text is taken literally, regular expression characters included.
                    mark = ClientTests.LogMark();
                    Send(stream, "<on air?>");
                    ClientTests.WaitForLog(mark, "online on 0/0");
                    Send(stream, "<clear>");
                    ClientTests.WaitForLog(mark, "cleared frame buffer 0 layer 0");
                    // Gives the earlier commands time to finish before a fresh mark is taken for
                    // the reset.
                    Thread.Sleep(1000);

                    mark = ClientTests.LogMark();
                    Send(stream, "<reset>");
                    // The reset shows up as a content request for zone main with count=2 written
                    // to the log.
                    ViewModelTests.WaitFor(() => ClientTests.Log(mark).Any(l => l.EndsWith("zone=main&count=2")), "the rundown is read from the top");

                    var before = CurrentShow();
                    // An unknown name must be logged and must leave the player's current show
                    // unchanged, checked by comparing with the value read before.
                    Send(stream, "<show:Nope>");
                    ViewModelTests.WaitFor(() => ClientTests.Log(mark).Any(l => l.Contains("Show 'Nope' was not found")), "an unknown show is logged");
                    Assert.Equal(before, CurrentShow());
                    // The name differs from "Other show" only in letter case, so show names are
                    // matched without regard to case.
                    Send(stream, "<show:other SHOW>");
                    ViewModelTests.WaitFor(() => CurrentShow() == other, "the show changes by name");
                }
            }
            finally
            {
                Stop(instance);
            }
        }

        [Fact]
        public void CommandsFromTheAutomationServerMayArriveInPieces()
        {
            // Port 0 lets the system pick a free port, read back from the listener's endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Without ServerMode the instance is the client and connects out to this listener.
            var instance = Started(s => { s.IPSettings.Enabled = true; s.IPSettings.Host = "127.0.0.1"; s.IPSettings.Port = port; });
            try
            {
                // Blocks until the instance has connected.
                using (var tcp = listener.AcceptTcpClient())
                {
                    var stream = tcp.GetStream();
                    var mark = ClientTests.LogMark();
                    // The command is split over two writes with a pause between them, and text
                    // before the opening '<' comes first; the instance must still assemble
                    // "<online>" and ignore the leading text.
                    Send(stream, "noise<onl");
                    Thread.Sleep(300);
                    Send(stream, "ine>");
                    Assert.Contains("^story.header=Automated story", ClientTests.WaitForLog(mark, "online on 0/0"));
                }
            }
            finally
            {
                // The listener is stopped before the instance, so the instance's connection is the
                // one that gets dropped.
                listener.Stop();
                Stop(instance);
            }
        }

        [Fact]
        public void AServerPortThatWasBusyIsListenedOnWhenStartedAgain()
        {
            // Holds a port on all addresses so the monitor cannot bind it on its first try.
            var busy = new TcpListener(IPAddress.Any, 0);
            busy.Start();
            var port = ((IPEndPoint)busy.LocalEndpoint).Port;
            var monitor = new NormeVex.Automation.TcpMonitor(new NormeVex.Automation.TcpSettingsModel { ServerMode = true, Port = port });
            try
            {
                // Start reports failure with false rather than throwing while the port is taken,
                // and the same monitor can then be started again once the port is free.
                Assert.False(monitor.Start());
                busy.Stop();
                Assert.True(monitor.Start());
                // The connection succeeds only if the second Start really listens on the port.
                using (new TcpClient("127.0.0.1", port)) { }
            }
            finally
            {
                busy.Stop();
                monitor.Stop();
            }
        }

        [Fact]
        public void AGpiMappedToACommandRunsIt()
        {
            // Maps device 1, GPI 2 to Online; no Text is set, so the command can only come through
            // the GPI path.
            var instance = Started(s => s.AutomationCommands = s.AutomationCommands.Concat(new[]
            {
                new CommandShortcut { Command = AutomationCommand.Online, GpiDeviceIndex = 1, GpiIndex = 2 },
            }).ToArray());
            try
            {
                // The GPI comes from the renderer's hardware, here its stand-in.
                object engine = typeof(ClientInstanceModel).GetField("clientImpl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance);
                foreach (var name in new[] { "playerImpl", "engine" })
                    engine = engine.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
                var renderer = (XPression.xpEngineClass)engine.GetType().GetProperty("XPression", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);

                var mark = ClientTests.LogMark();
                // GPI 3 on device 1 has no mapping and must only be logged, while GPI 2 runs the
                // mapped Online command.
                renderer.TriggerGPI(1, 3, true);
                ViewModelTests.WaitFor(() => ClientTests.Log(mark).Any(l => l.Contains("No GPI mapping for device #1, gpi #3")), "an unmapped GPI is logged");
                renderer.TriggerGPI(1, 2, true);
                ClientTests.WaitForLog(mark, "online on 0/0");
            }
            finally
            {
                Stop(instance);
            }
        }

        /// <summary>
        /// Callback for the API client that collects the ids of as-run reports. The list is locked
        /// both here and in the test's wait, because reports can arrive on another thread.
        /// </summary>
        private class Reports : IChameleonCallback
        {
            public readonly List<string> Ids = new List<string>();

            public void AsRunReport(string id)
            {
                lock (Ids)
                    Ids.Add(id);
            }
        }

        /// <summary>
        /// Long-polls the manual endpoint for commands after the given position. since=-1 with
        /// timeout 0 returns at once and is used only to read the current position.
        /// </summary>
        private JObject Manual(long since, int timeout) => JObject.Parse(server.Get($"/manual?since={since}&timeout={timeout}"));

        [Fact]
        public void EveryApiOperationReachesTheWebPlayer()
        {
            var settings = server.Instance.Settings.ServerSettings;
            // A free port is assigned before StartApiService, so the service listens on the port
            // the client connects to.
            settings.ApiPort = ServerFixture.FreePort();
            server.Instance.StartApiService();
            var reports = new Reports();
            var client = ChameleonClient.CreateTcpClient(reports, "127.0.0.1", settings.ApiPort);
            try
            {
                // Baseline position, so the later poll returns only the commands made by this
                // test.
                var since = (long)Manual(-1, 0)["since"];
                // Each client call below is expected to become one manual command in the same
                // order; a call that takes several projects still yields a single command.
                client.LoadProjects(new[] { "Morning", "Extra" });
                client.SetOnline("asset1", "Morning", "Lower", new Dictionary<string, TagData> { ["name.first"] = new TagData { Value = "Ada" } }, new Dictionary<string, string> { ["name"] = "n" }, true);
                client.Update("Morning", "Lower", new Dictionary<string, TagData> { ["name.first"] = new TagData { Value = "Grace" } });
                client.SetOnline("asset2", "Morning", "Bug", new Dictionary<string, TagData>(), false);
                client.SetOffline("Morning", "Bug");
                client.Clear("Morning", "Lower");
                client.ClearAll("Morning", true);
                client.ClearAll(new[] { "Extra" }, false);
                client.UnloadProject("Extra");
                client.LoadProject("Solo");
                client.UnloadProjects(new[] { "Solo" });
                // Puts a graphic online in a project that was never loaded; it is unloaded right
                // after, and its graphics must not stay in the loaded list.
                client.SetOnline("asset3", "Implicit", "Lower", new Dictionary<string, TagData>(), true);
                client.UnloadProject("Implicit");

                var commands = (JArray)Manual(since, 1000)["commands"];
                Assert.Equal(new[] { "load", "online", "update", "online", "offline", "clear", "clearall", "clearall", "unload", "load", "unload", "online", "unload" }, commands.Select(c => (string)c["command"]));
                // commands[2] is the update; the dotted tag key "name.first" comes out nested as
                // name then first, holding the updated value.
                Assert.Equal("Grace", (string)commands[2]["context"]["tags"][0]["data"]["name"]["first"]);

                var loaded = JObject.Parse(server.Get("/api/loadedprojects"));
                // Names come back in lower case, and only Morning is left because Extra, Solo and
                // Implicit were all unloaded.
                Assert.Equal(new[] { "morning" }, loaded["projects"].Select(p => (string)p));
                Assert.DoesNotContain(loaded["graphics"], g => (string)g["project"] == "implicit");

                // manualdata reads the file named after the id from a folder of the same name
                // under the project folder.
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(server.ProjectFolder, "asset1"));
                System.IO.File.WriteAllText(System.IO.Path.Combine(server.ProjectFolder, "asset1", "asset1.json"), "{\"template\":\"lower\"}");
                Assert.Equal("lower", (string)JObject.Parse(server.Get("/api/manualdata?id=asset1"))["template"]);

                // Posting a finished snipe for an asset must send an as-run report with that asset
                // name back to the API caller.
                ServerFixture.Send(server.BaseUrl + "/api/snipedone", "POST", "{\"bugSnipeAssetName\":\"asset1\"}");
                ViewModelTests.WaitFor(() => { lock (reports.Ids) return reports.Ids.Contains("asset1"); }, "the as-run report reaches the caller");
            }
            finally
            {
                client.Abort();
                server.Instance.StopApiService();
            }
            // After the service has stopped, a new connection to its port must fail with some
            // exception.
            Assert.ThrowsAny<Exception>(() => ChameleonClient.CreateTcpClient(reports, "127.0.0.1", settings.ApiPort));
        }

        [Fact]
        public void TheManualLongPollWaitsForNewCommandsOrItsTimeout()
        {
            var since = (long)Manual(-1, 0)["since"];
            var watch = Stopwatch.StartNew();
            // No command arrives, so the poll returns an empty list and the same position after
            // about its 700 ms timeout; the range leaves slack for timer jitter.
            var timedOut = Manual(since, 700);
            Assert.Empty(timedOut["commands"]);
            Assert.Equal(since, (long)timedOut["since"]);
            Assert.InRange(watch.ElapsedMilliseconds, 600, 5000);

            watch.Restart();
            // A 10 s poll runs in the background, and a command is added 300 ms later.
            var poll = System.Threading.Tasks.Task.Run(() => Manual(since, 10000));
            Thread.Sleep(300);
            server.Instance.AddCommand("hello");
            Assert.Equal("hello", (string)poll.Result["commands"][0]["command"]);
            // The position advances by one for each command, so since + 1 follows a single added
            // command.
            Assert.Equal(since + 1, (long)poll.Result["since"]);
            // At least 250 ms shows the poll really waited; far under 10 s shows it returned when
            // the command arrived rather than at its timeout.
            Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);
        }
    }
}
