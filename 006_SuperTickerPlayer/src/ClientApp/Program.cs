namespace SuperTicker.Player.ClientApp
{
    using System;
    using System.Linq;
    using Mono.Unix;
    using Mono.Unix.Native;
    using BLSoft;
    using Model;
    using PlayerClient;
    using PlayerServer.Core;

    /// <summary>
    /// The program's start without window or tray (WPF does not run under Mono): the work of
    /// App.Application_Startup and MainViewModel (each instance's server and player client), until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = Settings.LoadSettings();
            ErrorLog.SetLogFilter((ErrorLogType)settings.LogSetting);
            Console.WriteLine($"{Utilities.ProductName} {Utilities.ProductVersion}: settings {Settings.Filename}, log {ErrorLog.LogFolder}");

            var instances = settings.InstanceSettings.Select(s => new Instance(s, "ST 3.0")).ToList();
            foreach (var instance in instances.Where(x => x.Settings.ServerSettings.AutoStart))
                Console.WriteLine($"{instance.Settings.Name}: server {(instance.Start() ? "started" : "failed")} on port {instance.Settings.ServerSettings.Port}");

            var index = 1;
            var clients = settings.InstanceSettings.Select(s => new GraphicEngine(() => new SdiInstanceSettings(s), index++)).ToList();
            clients.ForEach(c => c.Start());

            // Ctrl+C or a kill (SIGINT, SIGTERM) ends it.
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });

            clients.ForEach(c => c.Dispose());
            foreach (var instance in instances)
            {
                instance.Stop();
                instance.Dispose();
            }
        }
    }
}
