namespace SuperTicker.Player.ClientApp
{
    using System;
    using System.Linq;
    using System.Threading;
    using BLSoft;
    using Model;
    using PlayerServer.Core;

    /// <summary>
    /// The program's start without window or tray (WPF does not run under Mono): the work of
    /// App.Application_Startup and MainViewModel, until Ctrl+C.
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

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();

            foreach (var instance in instances)
            {
                instance.Stop();
                instance.Dispose();
            }
        }
    }
}
