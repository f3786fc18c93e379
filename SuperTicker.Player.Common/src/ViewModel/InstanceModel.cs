/*
 * Builds one player instance's view-model tree. It wraps a new Instance made from the settings'
 * backing data and the project format, then creates the database, server, player, automation and
 * scheduler sub-models over that same Instance and settings object. Settings notifications are
 * routed to actions: serial and IP changes start or stop the matching automation command, and API
 * changes restart or stop the Instance's API service. Dispose drops the sub-model references and
 * disposes the shared Instance.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NormeVex.ViewModel;
using SuperTicker.PlayerServer.Core;

namespace SuperTicker.Player.Common.ViewModel
{
    public class InstanceModel : ModelBase<Instance>, IDisposable
    {
        public InstanceModel(InstanceSettingsModel settings, string projectFormat)
        {
            BackingStore = new Instance(settings.BackingStore, projectFormat);
            Settings = settings;

            // Automation is only assigned further down, so the serial and IP cases rely on the
            // constructor having finished before such notifications arrive.
            Settings.PropertyChanged += (s, e) =>
            {
                switch (e.PropertyName)
                {
                    case "PlayerName":
                        RestartServer();
                        break;
                    case "SerialSettings":
                        if (Settings.SerialSettings.IsEnabled)
                        {
                            Automation.StartSerialCommand.Execute(null);
                        }
                        else
                        {
                            Automation.StopSerialCommand.Execute(null);
                        }
                        break;
                    case "IPSettings":
                        if (Settings.IPSettings.IsEnabled)
                        {
                            Automation.StartIPCommand.Execute(null);
                        }
                        else
                        {
                            Automation.StopIPCommand.Execute(null);
                        }
                        break;
                    case "ApiEnabled":
                    // Any of the three API properties restarts the service by stopping it and then
                    // starting it, so a new endpoint or port takes effect; when the API is
                    // disabled it is only stopped.
                    case "ApiEndpoint":
                    case "ApiPort":
                        if (Settings.ApiEnabled)
                        {
                            BackingStore.StopApiService();
                            BackingStore.StartApiService();
                        }
                        else
                        {
                            BackingStore.StopApiService();
                        }
                        break;
                    default:
                        break;
                }
            };

            // Only the data model is also given this instance model.
            Database = new InstanceDataModel(BackingStore, Settings, this);
            Server = new InstanceServerModel(BackingStore, Settings);
            Player = new InstancePlayerModel(BackingStore, Settings, projectFormat);
            Automation = new InstanceAutomationModel(BackingStore, Settings);
            Scheduler = new InstanceSchedulerModel(BackingStore, Settings);
        }
        public void RefreshPlayer()
        {
            if (Player != null)
            {
                // The refresh is handed to ModelBase.QueueTask instead of running inline; nothing
                // is queued once Dispose has cleared Player.
                ModelBase.QueueTask(Player.RefreshPlayer);
            }
        }

        public InstanceSettingsModel Settings { get; }


        public InstanceDataModel Database { get; private set; }
        public InstanceServerModel Server { get; private set; }
        public InstancePlayerModel Player { get; private set; }
        public InstanceAutomationModel Automation { get; }
        public InstanceSchedulerModel Scheduler { get; }

        public ICommand AddInstanceCommand { get; set; }
        public ICommand RemoveInstanceCommand { get; set; }
        /// <summary>
        /// Clears the player, server and database references, then disposes the shared Instance and
        /// drops it.
        /// </summary>
        public virtual void Dispose()
        {
            Player = null;
            Server = null;
            Database = null;
            BackingStore.Dispose();
            BackingStore = null;
        }
        public void RestartServer()
        {
        }
        public string Url
        {
            get { return string.Format("http://localhost:{0}/{1}", Settings.ServerPort, Settings.Endpoint); }
        }
    }
}
