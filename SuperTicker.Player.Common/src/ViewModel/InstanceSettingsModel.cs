/*
 * Wraps a CoreSettings object as a bindable view model. Each property reads and writes straight
 * through to one section of the backing data (flow, player, server, API or scheduler) and raises
 * PropertyChanged under its own name. The nested serial, TCP and automation-shortcut models are
 * wrapped as well, and any change inside them is re-raised as SerialSettings, IPSettings or
 * AutomationCommands, the names InstanceModel switches on. One constructor wraps the given data or
 * a new CoreSettings; the other wraps a CoreSettings built from another model's backing data.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using NormeVex;
using NormeVex.Automation;
using NormeVex.Collections;
using NormeVex.ViewModel;
using SuperTicker.PlayerServer.Core;

namespace SuperTicker.Player.Common.ViewModel
{
    public class InstanceSettingsModel : ModelBase<CoreSettings>
    {
        //Public Constructors
        public InstanceSettingsModel(CoreSettings data = null) : base(data ?? new CoreSettings())
        {
            // Example: on settings with no player name, PlayerName becomes
            // Environment.MachineName. Assigning through the property raises PlayerName, but this
            // happens before any outside handler can subscribe.
            PlayerName = PlayerName ?? System.Environment.MachineName;
            InitCommands();

            SerialSettings = new SerialPortSettingsModel(BackingStore.SerialSettings);
            // Every property change in the serial model is collapsed into one SerialSettings
            // notification, so listeners react to the group as a whole instead of to single
            // fields.
            SerialSettings.PropertyChanged += (s, e) => NotifyPropertyChanged("SerialSettings");

            IPSettings = new TcpSettingsModel(BackingStore.IPSettings);
            IPSettings.PropertyChanged += (s, e) => NotifyPropertyChanged("IPSettings");

            // Each shortcut model wraps one backing command and reports its own changes as
            // AutomationCommands. Only items wrapped here get this per-item handler; items added
            // later raise only the collection change.
            AutomationCommands = new ObservableCollection<CommandShortcutModel>(BackingStore.AutomationCommands.Select(x =>
            {
                var shortcut = new CommandShortcutModel(x);
                shortcut.PropertyChanged += (s, e) => NotifyPropertyChanged("AutomationCommands");
                return shortcut;
            }));
            AutomationCommands.CollectionChanged += (s, e) => NotifyPropertyChanged("AutomationCommands");
        }
        /// <summary>
        /// Wraps a CoreSettings constructed from the other model's backing data instead of that
        /// data itself, then rebuilds the nested models and their handlers in the same way as the
        /// first constructor.
        /// </summary>
        public InstanceSettingsModel(InstanceSettingsModel original) : base(new CoreSettings(original.BackingStore))
        {
            PlayerName = PlayerName ?? System.Environment.MachineName;
            InitCommands();
            
            SerialSettings = new SerialPortSettingsModel(BackingStore.SerialSettings);
            SerialSettings.PropertyChanged += (s, e) => NotifyPropertyChanged("SerialSettings");

            IPSettings = new TcpSettingsModel(BackingStore.IPSettings);
            IPSettings.PropertyChanged += (s, e) => NotifyPropertyChanged("IPSettings");

            AutomationCommands = new ObservableCollection<CommandShortcutModel>(BackingStore.AutomationCommands.Select(x =>
            {
                var shortcut = new CommandShortcutModel(x);
                shortcut.PropertyChanged += (s, e) => NotifyPropertyChanged("AutomationCommands");
                return shortcut;
            }));
            AutomationCommands.CollectionChanged += (s, e) => NotifyPropertyChanged("AutomationCommands");
        }

        private void InitCommands()
        {
            // Both commands only set NameEditing, which raises its own notification.
            this.StartNameEdit = new DelegateCommand(x => this.NameEditing = true, false);
            this.EndNameEdit = new DelegateCommand(x => this.NameEditing = false, false);
        }

        //Public properties

        public string Name
        {
            get { return BackingStore.Name; }
            set
            {
                // Name, FlowUrl, User, Password and Timeout skip both the write and the
                // notification when the value is unchanged. The player, server, API and scheduler
                // properties below always write and notify.
                if (string.Equals(BackingStore.Name, value))
                {
                    return;
                }

                BackingStore.Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private bool _NameEditing;
        public bool NameEditing
        {
            get { return _NameEditing; }
            set
            {
                // NameEditing exists only in this model and is not stored in the backing settings.
                _NameEditing = value;
                NotifyPropertyChanged("NameEditing");
            }
        }

        public ICommand StartNameEdit { get; set; }
        public ICommand EndNameEdit { get; set; }

        public string FlowUrl
        {
            // The flow connection values live in BackingStore.FlowSettings.
            get { return BackingStore.FlowSettings.FlowUrl; }
            set
            {
                if (string.Equals(BackingStore.FlowSettings.FlowUrl, value))
                {
                    return;
                }
                BackingStore.FlowSettings.FlowUrl = value;
                NotifyPropertyChanged("FlowUrl");
            }
        }

        public string User
        {
            get { return BackingStore.FlowSettings.User; }
            set
            {
                if (string.Equals(BackingStore.FlowSettings.User, value))
                {
                    return;
                }
                BackingStore.FlowSettings.User = value;
                NotifyPropertyChanged("User");
            }
        }

        public string Password
        {
            get { return BackingStore.FlowSettings.Password; }
            set
            {
                // string.Equals treats two nulls as equal, so setting null over null raises
                // nothing.
                if (string.Equals(BackingStore.FlowSettings.Password, value))
                {
                    return;
                }
                BackingStore.FlowSettings.Password = value;
                NotifyPropertyChanged("Password");
            }
        }

        public int Timeout
        {
            get { return BackingStore.FlowSettings.Timeout; }
            set
            {
                if(BackingStore.FlowSettings.Timeout == value)
                {
                    return;
                }
                BackingStore.FlowSettings.Timeout = value;
                NotifyPropertyChanged("Timeout");
            }
        }

        public string PlayerName
        {
            get { return BackingStore.PlayerSettings.Name; }
            set
            {
                // Any assignment, even of the same name, raises PlayerName, and InstanceModel
                // answers that notification by calling RestartServer.
                BackingStore.PlayerSettings.Name = value;
                NotifyPropertyChanged("PlayerName");
            }
        }

        /// <summary>
        /// The Category and DisplayName attributes only give captions to tools that read
        /// component-model metadata, such as a property grid; they do not affect the stored value.
        /// </summary>
        [Category("Player")]
        [DisplayName("Project Folder")]
        public string ProjectFolder
        {
            get { return BackingStore.PlayerSettings.ProjectFolder; }
            set
            {
                BackingStore.PlayerSettings.ProjectFolder = value;
                NotifyPropertyChanged("ProjectFolder");
            }
        }

        [DisplayName("Set Player Online on Launch")]
        public bool AutoOnline
        {
            get { return BackingStore.PlayerSettings.AutoOnline; }
            set
            {
                BackingStore.PlayerSettings.AutoOnline = value;
                NotifyPropertyChanged("AutoOnline");
            }
        }

        [DisplayName("Social Media Expiry (Hours)")]
        public int SocialMediaExpiryHours
        {
            get { return BackingStore.PlayerSettings.SocialMediaExpiryHours; }
            set
            {
                BackingStore.PlayerSettings.SocialMediaExpiryHours = value;
                NotifyPropertyChanged("SocialMediaExpiryHours");
            }
        }

        [DisplayName("Start Server On Launch")]
        public bool AutoStartServer
        {
            // The view-model name AutoStartServer maps to ServerSettings.AutoStart.
            get { return BackingStore.ServerSettings.AutoStart; }
            set
            {
                BackingStore.ServerSettings.AutoStart = value;
                NotifyPropertyChanged("AutoStartServer");
            }
        }

        public string Endpoint
        {
            get { return BackingStore.ServerSettings.Endpoint; }
            set
            {
                BackingStore.ServerSettings.Endpoint = value;
                NotifyPropertyChanged("Endpoint");
            }
        }

        public int ServerPort
        {
            // InstanceModel.Url combines ServerPort with Endpoint.
            get { return BackingStore.ServerSettings.Port; }
            set
            {
                BackingStore.ServerSettings.Port = value;
                NotifyPropertyChanged("ServerPort");
            }
        }

        public int SecurePort
        {
            get { return BackingStore.ServerSettings.SecurePort; }
            set
            {
                BackingStore.ServerSettings.SecurePort = value;
                NotifyPropertyChanged("SecurePort");
            }
        }

        public bool ApiEnabled
        {
            get { return BackingStore.ServerSettings.ApiEnabled; }
            set
            {
                // InstanceModel restarts or stops the API service on ApiEnabled, ApiEndpoint and
                // ApiPort notifications, so each assignment here triggers that response even when
                // the value is the same.
                BackingStore.ServerSettings.ApiEnabled = value;
                NotifyPropertyChanged("ApiEnabled");
            }
        }

        public string ApiEndpoint
        {
            get { return BackingStore.ServerSettings.ApiEndpoint; }
            set
            {
                BackingStore.ServerSettings.ApiEndpoint = value;
                NotifyPropertyChanged("ApiEndpoint");
            }
        }

        public int ApiPort
        {
            get { return BackingStore.ServerSettings.ApiPort; }
            set
            {
                BackingStore.ServerSettings.ApiPort = value;
                NotifyPropertyChanged("ApiPort");
            }
        }

        public bool SchedulerEnabled
        {
            get { return BackingStore.SchedulerSettings.Enabled; }
            set
            {
                // InstanceSchedulerModel signals the Instance and refreshes its status on both
                // SchedulerEnabled and SchedulerInterval notifications.
                BackingStore.SchedulerSettings.Enabled = value;
                NotifyPropertyChanged("SchedulerEnabled");
            }
        }

        public int SchedulerInterval
        {
            // InstanceSchedulerModel reads the interval as seconds when it works out the next
            // check time.
            get { return BackingStore.SchedulerSettings.Interval; }
            set
            {
                BackingStore.SchedulerSettings.Interval = value;
                NotifyPropertyChanged("SchedulerInterval");
            }
        }

        /// <summary>
        /// Get-only and set once in the constructor, so the handlers attached there stay with the
        /// object the view sees.
        /// </summary>
        public SerialPortSettingsModel SerialSettings { get; }

        public TcpSettingsModel IPSettings { get; }

        public ObservableCollection<CommandShortcutModel> AutomationCommands { get; }
    }
}
