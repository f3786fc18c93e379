/*
 * Integration tests drive the app's view models against a shared server fixture, and every test
 * builds its instance settings through Saved. The client tests mark the log, start the server and
 * client, go online and wait for log lines. They then shut everything down through Stop in a
 * finally block. WaitFor polls a condition until it holds or twenty seconds pass. The last test
 * writes real settings to the settings file and puts the earlier file contents back afterward.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SuperTicker.Player.ClientApp.Model;
using SuperTicker.Player.ClientApp.ViewModel;
using SuperTicker.Player.Common.ViewModel;
using Xunit;

namespace SuperTicker.Tests
{
    /// <summary>
    /// Tests in this xUnit collection share one ServerFixture instance, which the constructor
    /// receives.
    /// </summary>
    [Collection("Server")]
    public class ViewModelTests
    {
        private readonly ServerFixture server;

        public ViewModelTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>An instance of the app as it is saved, with its own server port and the test player's name.</summary>
        internal static SdiInstanceSettings Saved(ServerFixture server)
        {
            var settings = new SdiInstanceSettings { Name = "VM" };
            settings.FlowSettings.FlowUrl = server.FlowUrl;
            settings.FlowSettings.User = "flow";
            settings.FlowSettings.Password = "secret";
            // Each call asks for a fresh free port, and the custom data port is set to the same
            // number.
            settings.ServerSettings.Port = ServerFixture.FreePort();
            settings.CustomDataPort = settings.ServerSettings.Port;
            settings.PlayerSettings.Name = ServerFixture.PlayerName;
            settings.PlayerSettings.ProjectFolder = server.ProjectFolder;
            return settings;
        }

        /// <summary>
        /// The server model is read before Dispose so it can still be stopped afterward; the order
        /// is signal, dispose the instance, then stop the server.
        /// </summary>
        internal static void Stop(ClientInstanceModel instance)
        {
            var serverModel = instance.Server;
            instance.BackingStore.SignalShowChange();
            instance.Dispose();
            serverModel.StopServer();
        }

        /// <summary>
        /// The condition is checked before each 100 ms sleep, so a condition that already holds
        /// returns at once; after 20 seconds the assertion fails with the given description.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 20, what);
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void TheAppStartsServerAndClientThroughItsViewModels()
        {
            ClientTests.PlayedShow(server, "Startup", "Started story");
            // The mark is taken before the instance starts, and each later WaitForLog call is
            // given it.
            var mark = ClientTests.LogMark();
            var instance = new ClientInstanceModel(new SdiInstanceSettingsModel(Saved(server)));
            try
            {
                Assert.True(instance.Server.StartServer());
                Assert.True(instance.StartupClient(1));
                ClientTests.WaitForLog(mark, "loaded project");
                instance.OnlineCommand.Execute(null);
                // Going online must log the header of the show played for this player.
                Assert.Contains("^story.header=Started story", ClientTests.WaitForLog(mark, "online on 0/0"));
                // The started server answers the show endpoint on the configured port with HTTP
                // 200.
                Assert.Equal(200, ServerFixture.Send($"http://localhost:{instance.Settings.ServerPort}/Ticker/api/show").Status);
            }
            finally
            {
                Stop(instance);
            }
        }

        [Fact]
        public void DatabaseSettingsAreAppliedAndChecked()
        {
            var saved = Saved(server);
            var instance = new InstanceModel(new SdiInstanceSettingsModel(saved), "ST 3.0");
            var database = instance.Database;
            Assert.True(database.IsValid, database.Status);
            // The valid state comes first, then a wrong password, then an unreachable URL; each
            // case is checked after ApplyDatabaseSettings runs again.
            Assert.Equal($"Connected to {ServerFixture.Database} on 127.0.0.1.", database.Status);

            instance.Settings.Password = "wrong";
            database.ApplyDatabaseSettings();
            Assert.False(database.IsValid);
            Assert.Equal("Invalid Flow Credentials", database.Status);

            // The URL uses a free port, so no server answers there.
            var deadUrl = $"http://127.0.0.1:{ServerFixture.FreePort()}/";
            instance.Settings.FlowUrl = deadUrl;
            database.ApplyDatabaseSettings();
            Assert.False(database.IsValid);
            Assert.Equal("Invalid Flow URL: " + deadUrl, database.Status);
            instance.Dispose();
        }

        [Fact]
        public void AnAppliedShowIsWrittenToThePlayerAndPlayed()
        {
            ClientTests.PlayedShow(server, "Before", "Old story");
            var next = ClientTests.PlayedShow(server, "After", "New story");
            // The player row points at Before with no channel, so startup should read Before as
            // the assigned show.
            server.Sql("UPDATE player SET current_theme=(SELECT ID FROM `show` WHERE name='Before'), channelID=NULL WHERE player_name=@p0", ServerFixture.PlayerName);
            var mark = ClientTests.LogMark();
            var instance = new ClientInstanceModel(new SdiInstanceSettingsModel(Saved(server)));
            try
            {
                instance.Server.StartServer();
                instance.StartupClient(1);
                instance.Player.RefreshPlayer();
                WaitFor(() => instance.Player.AssignedShow?.Name == "Before", "the assigned show is read");
                ClientTests.WaitForLog(mark, "loaded project");
                instance.OnlineCommand.Execute(null);
                ClientTests.WaitForLog(mark, "online on 0/0");

                mark = ClientTests.LogMark();
                // Single throws unless exactly one available show has the id of After.
                instance.Player.NextShow = instance.Player.AvailableShows.Single(s => s.Id == next);
                instance.ApplyShowCommand.Execute(null);
                Assert.Contains("^story.header=New story", ClientTests.WaitForLog(mark, "online on 0/0"));
                WaitFor(() =>
                {
                    using (var db = server.Db())
                    {
                        dynamic player = db.QuerySingle("SELECT current_theme, channelID FROM player WHERE player_name=@p", "@p", ServerFixture.PlayerName);
                        // Applying the show stores the new show id and leaves channelID null.
                        return player.current_theme == next && player.channelID == null;
                    }
                }, "the show is written to the player row");
            }
            finally
            {
                Stop(instance);
            }
        }

        [Fact]
        public void ChangedSettingsAreSavedAndLoadedBack()
        {
            var file = Settings.Filename;
            // A null backup means no settings file existed, so the finally block deletes the file
            // instead of restoring it.
            var backup = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                var model = new SettingsModel(new Settings { InstanceSettings = new[] { Saved(server) } });
                var instance = model.InstanceSettings.Single();
                // The settings are loaded back with no explicit save, so these setters must
                // persist the change themselves.
                instance.ServerPort = 8765;
                instance.Password = "s3cret";

                var loaded = (SdiInstanceSettings)Settings.LoadSettings().InstanceSettings.Single();
                Assert.Equal(8765, loaded.ServerSettings.Port);
                Assert.Equal("s3cret", loaded.FlowSettings.Password);
                // The stored secure password bytes, read as UTF-16 text, must differ from the
                // plain password.
                Assert.NotEqual("s3cret", System.Text.Encoding.Unicode.GetString(loaded.FlowSettings.SecurePassword));
                // The loaded settings hold a "<show:#>" automation command even though Saved sets
                // none.
                Assert.Contains(loaded.AutomationCommands, c => c.Text == "<show:#>");
            }
            finally
            {
                if (backup != null)
                    File.WriteAllBytes(file, backup);
                else
                    File.Delete(file);
            }
        }
    }
}
