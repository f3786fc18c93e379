/*
 * Starts the tray-based client application. It sets up logging and the shared dispatcher, and then
 * takes one of two paths. With an -installer argument it relaunches the executable and exits.
 * Otherwise it builds the notification icon and the MainViewModel, and starts the instances on a
 * background task. On exit the view model is disposed, which closes the window and shuts the
 * application down.
 */
using BLSoft;
using SuperTicker.Player.Common.ViewModel;
using NormeVex;
using NormeVex.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SuperTicker.Player.ClientApp.ViewModel;
using SuperTicker.PlayerServer;
using Telerik.Windows.Controls;
using VS = Telerik.Windows.Controls.VisualStudio2013Palette;
using SuperTicker.PlayerServer.Core;
using System.Reflection;

namespace SuperTicker.Player.ClientApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private MainViewModel ViewModel;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Utilities.IsWpfApplication = true;
            Tools.KillOtherInstances();

            //Flush any logs older than one month
            ErrorLog.FlushOldLogs(DateTime.Now.Subtract(TimeSpan.FromDays(30)));

            ModelBase.Dispatcher = Dispatcher;
            // The complement keeps every log type except Debug and Verbose.
            ErrorLog.SetLogFilter(~(ErrorLogType.Debug | ErrorLogType.Verbose));

            NancyBootstrapper.DebugScriptFolder = @"..\..\..\..\..\PlayerCore\";

            // With -installer anywhere in the arguments (matched without regard to case), a new
            // process of the entry executable is started and this one shuts down without creating
            // a view model.
            if (e.Args.Length > 0 && e.Args.Any(x => string.Equals(x, "-installer", StringComparison.CurrentCultureIgnoreCase)))
            {
                System.Diagnostics.Process.Start(Assembly.GetEntryAssembly().Location);
                Application.Current.Shutdown();
            }
            else
            {
                VS.LoadPreset(VS.ColorVariation.Dark);

                var image = GetResourceStream(new Uri("pack://application:,,,/TickerHost;component/Ticker.ico"));
                var aboutBG = GetResourceStream(new Uri("image/aboutBG.png", UriKind.Relative));
                var aboutButton = GetResourceStream(new Uri("image/aboutButton.png", UriKind.Relative));
                var notification = new NotificationModel(new System.Drawing.Icon(image.Stream), null, new System.Drawing.Bitmap(aboutBG.Stream), new System.Drawing.Bitmap(aboutButton.Stream));
                ViewModel = new MainViewModel(notification);

                // Startup runs on a separate task, so starting servers and clients does not hold
                // up the startup event; its outcome is reported through the notification.
                Task.Factory.StartNew(() =>
                {
                    ViewModel.Startup();
                });
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // ViewModel stays null on the -installer path, so there is nothing to dispose then.
            if (ViewModel != null)
            {
                ViewModel.Dispose();
                ViewModel = null;
            }
        }
    }
}
