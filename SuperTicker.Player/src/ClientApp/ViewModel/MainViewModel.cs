/*
 * Holds the state behind the main window and the tray notification: persisted settings, the log
 * view model and the list of client instances. The constructor rebuilds instances from saved
 * settings. Startup, called from a background task, starts auto-start servers in parallel and then
 * each client in order. The notification's callbacks show, toggle or shut down the window. Adding
 * or removing an instance rewrites Settings.InstanceSettings from the current list and saves it,
 * so the stored order follows the displayed one; Dispose tears everything down and ends the
 * application.
 */
using BLSoft;
using SuperTicker.Player.Common.ViewModel;
using NormeVex;
using NormeVex.Collections;
using NormeVex.ViewModel;
using SuperTicker.Player.ClientApp.Model;
using SuperTicker.PlayerServer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SuperTicker.Player.ClientApp.View;
using WF = System.Windows.Forms;

namespace SuperTicker.Player.ClientApp.ViewModel
{
    class MainViewModel : ModelBase
    {
        /// <summary>
        /// Set before any deliberate close so that the window's Closing handler lets the window
        /// really close instead of hiding it.
        /// </summary>
        private bool IsShuttingDown = false;

        public LogViewModel Log { get; private set; }
        public SettingsModel Settings { get; private set; }
        public NotificationModel Notification { get; private set; }
        public ObservableCollection<ClientInstanceModel> Instances { get; private set; }

        public MainViewModel(NotificationModel notification)
        {
            Settings = new SettingsModel(null);
            Log = new LogViewModel((ErrorLogType)Settings.BackingStore.LogSetting);
            // Any property change on the log view model writes its current filter back into the
            // settings and saves at once.
            Log.PropertyChanged += (s, e) =>
            {
                Settings.BackingStore.LogSetting = (int)Log.LogSetting;
                Settings.Save();
            };

            Notification = notification;
            Notification.ShowWindow = DoShowWindow;
            Notification.ToggleWindow = DoToggleWindow;
            Notification.OnShutdown = DoShutdown;

            Instances = new ObservableCollection<ClientInstanceModel>();
            // Saved instances are appended in stored order; passing their settings skips name
            // generation in AddInstance.
            foreach (var x in Settings.InstanceSettings)
            {
                AddInstance(x, Instances.LastOrDefault());
            }

            if (Instances.Count == 0)
            {
                //Ensure we have at least one Instance to display
                AddInstance();
            }
        }

        public void Dispose()
        {
            // Raised first so that closing the main window below is not cancelled by its Closing
            // handler.
            IsShuttingDown = true;

            if (Notification != null)
            {
                Notification.Dispose();
                Notification = null;
            }

            foreach (var x in Instances)
            {
                x.Dispose();
            }
            Instances.Clear();

            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Close();
                Application.Current.MainWindow = null;
            }

            Application.Current.Shutdown();
        }

        public void Startup()
        {
            bool noErrors = true;
            // Servers start concurrently; any instance with AutoStartServer whose StartServer
            // returns false marks the run as having errors.
            Parallel.ForEach(Instances, x =>
            {
                if (x.Server.Settings.AutoStartServer && !x.Server.StartServer())
                    noErrors = false;
            });

            var instanceIndex = 1;
            foreach (var x in Instances)
            {
                // StartupClient is evaluated before noErrors, so every client is started even
                // after an earlier failure; instances get 1-based indexes in list order.
                noErrors = x.StartupClient(instanceIndex++) && noErrors;
            }

            if (noErrors)
            {
                Notification.Notify("Started successfully.", WF.ToolTipIcon.Info);
            }
            else
            {
                Notification.Notify("Started with errors.", WF.ToolTipIcon.Warning);
            }
        }

        private void DoShowWindow()
        {
            InvokeAction(() =>
            {
                // The window is created on first show, bound to this view model and kept alive:
                // closing it only hides it and leaves the app in the tray unless shutdown is under
                // way.
                if (Application.Current.MainWindow == null)
                {
                    Application.Current.MainWindow = new View.MainWindow();
                    Application.Current.MainWindow.DataContext = this;

                    Application.Current.MainWindow.Closing += (s, e) =>
                    {
                        if (!IsShuttingDown)
                        {
                            Application.Current.MainWindow.Hide();
                            Notification.Notify("Still running.", WF.ToolTipIcon.Info);
                            e.Cancel = true;
                        }
                    };
                }

                Application.Current.MainWindow.Show();
                Application.Current.MainWindow.Activate();
            });        
        }

        private void DoToggleWindow()
        {
            // Shows the window when it doesn't exist yet or is hidden, otherwise hides it.
            if (Application.Current.MainWindow == null || Application.Current.MainWindow.IsVisible == false)
            {
                DoShowWindow();
            }
            else
            {
                Application.Current.MainWindow.Hide();
            }
        }

        private void DoShutdown()
        {
            // Application.Shutdown leads to App's exit handler, which calls Dispose.
            IsShuttingDown = true;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Creates an instance view model, wires its add and remove commands, inserts it into
        /// Instances and persists the list. Without settings, it copies the settings of after (or
        /// uses defaults) and picks the first free player name.
        /// </summary>
        private bool AddInstance(SdiInstanceSettingsModel settings = null, ClientInstanceModel after = null)
        {
            var retVal = false;
            if (settings == null)
            {
                if (after == null)
                {
                    settings = new SdiInstanceSettingsModel();
                }
                else
                {
                    settings = new SdiInstanceSettingsModel(after.SdiSettings);
                }

                // Names run "<machine> XPR", then "<machine> XPR 2", "<machine> XPR 3" and so on;
                // with "PC1 XPR" and "PC1 XPR 2" taken, the new instance gets "PC1 XPR 3".
                var instanceNum = 1;
                while (true)
                {
                    var playerName = $"{Environment.MachineName} XPR";
                    if (instanceNum > 1)
                    {
                        playerName = $"{Environment.MachineName} XPR {instanceNum}";
                    }

                    if (!Instances.Any(x => string.Equals(x.Settings.PlayerName, playerName)))
                    {
                        settings.PlayerName = playerName;
                        break;
                    }

                    instanceNum++;
                }
            }

            var newInstance = new ClientInstanceModel(settings);
            // The add command inserts a copy of the clicked instance right after it; the remove
            // command asks for confirmation and removes only on Yes.
            newInstance.AddInstanceCommand = new DelegateCommand(x =>
            {
                AddInstance(null, x as ClientInstanceModel);
            }, true);

            newInstance.RemoveInstanceCommand = new DelegateCommand(x =>
            {
                var instance = x as ClientInstanceModel;
                if (WF.MessageBox.Show($"Are you sure you want to remove the instance: {instance.Settings.Name}?", "Confirm Instance Removal", WF.MessageBoxButtons.YesNoCancel) == WF.DialogResult.Yes)
                {
                    RemoveInstance(instance);
                }
            }, true);

            // An empty list inserts at 0; otherwise the new instance goes right after after, e.g.
            // after at index 1 gives index 2.
            var indexToAdd = Instances.Count;
            if (indexToAdd > 0)
            {
                indexToAdd = Instances.IndexOf(after) + 1;
            }

            InvokeAction(() =>
            {
                Instances.Insert(indexToAdd, newInstance);
            });

            //Update Settings to reflect change, and save
            Settings.InstanceSettings = Instances.Select(x => x.SdiSettings).ToList();
            Settings.Save();

            return retVal;
        }

        /// <summary>
        /// Persists and disposes only when the instance was actually in the list; disposal is
        /// queued rather than run inline.
        /// </summary>
        private void RemoveInstance(ClientInstanceModel instance)
        {
            if (InvokeAction(() =>
            {
                return Instances.Remove(instance);
            }))
            {
                //If one was successfully removed, update Settings to reflect change, and save
                Settings.InstanceSettings = Instances.Select(x => x.SdiSettings).ToList();
                Settings.Save();

                QueueTask(() => 
                {
                    instance.Dispose();
                });
            }
        }
    }
}
