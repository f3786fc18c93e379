namespace SuperTicker.Player.ClientApp
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using BLSoft;
    using Common.ViewModel;
    using Mono.Unix;
    using Mono.Unix.Native;
    using ViewModel;

    /// <summary>
    /// The program's start without window or tray (WPF does not run under Mono): the work of
    /// App.Application_Startup and MainViewModel (each instance's server and player client), until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = new SettingsModel(null);
            var log = new LogViewModel((ErrorLogType)settings.BackingStore.LogSetting);
            Console.WriteLine($"{Utilities.ProductName} {Utilities.ProductVersion}: settings {Model.Settings.Filename}, log {ErrorLog.LogFolder}");

            var instances = settings.InstanceSettings.Select(x => new ClientInstanceModel(x)).ToList();
            Parallel.ForEach(instances, x =>
            {
                if (x.Server.Settings.AutoStartServer)
                    Console.WriteLine($"{x.Settings.Name}: server {(x.Server.StartServer() ? "started" : "failed")} on port {x.Settings.ServerPort}");
            });
            var instanceIndex = 1;
            foreach (var x in instances)
                x.StartupClient(instanceIndex++);

            // Ctrl+C or a kill (SIGINT, SIGTERM) ends it.
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });

            foreach (var x in instances)
                x.Dispose();
        }
    }
}
