using System;
using System.Windows.Input;

using NormeVex;
using NormeVex.ViewModel;

using ReaderUtils;

using SuperTicker.PlayerServer.Core;

namespace SuperTicker.Player.Common.ViewModel
{
    /// <summary>
    /// Model for instances (used by the SuperTicker Server)
    /// </summary>
    public class InstanceDataModel : ModelBase<Instance>
    {
        private bool _IsBusy = false;
        private bool _IsValid = false;
        private bool _IsModified = false;
        private string _Status;

        private InstanceModel InstanceModel { get; } = null;

        /// <summary>
        /// Construct the instance data model
        /// </summary>
        /// <param name="instance">The base instance</param>
        /// <param name="settings">The instance settings</param>
        /// <param name="instanceModel">Instance model used to refresh the player</param>
        public InstanceDataModel(Instance instance, InstanceSettingsModel settings, InstanceModel instanceModel) : base(instance)
        {
            Settings = settings;
            // Any property change on the settings marks the model as modified, including changes
            // made by Revert and by loading.
            Settings.PropertyChanged += (s, e) => { IsModified = true; };
            // This snapshot is taken once at construction. Revert always restores these values,
            // not the last applied ones.
            OriginalValues = Settings.BackingStore.Clone();
            UpdateServer();

            ApplyDatabaseSettingsCommand = new DelegateCommand(x => ApplyDatabaseSettings(), false);
            // Revert goes through QueueTask, while Apply runs directly on the calling thread.
            RevertDatabaseSettingsCommand = new DelegateCommand(x => QueueTask(() => Revert()), false);

            // The settings are validated straight away, so Status and IsValid hold a value from
            // the start. InstanceModel is still null at this point, so the player refresh is
            // skipped during construction.
            ApplyDatabaseSettings();

            InstanceModel = instanceModel;
        }

        /// <summary>
        /// The instance settings for this data model
        /// </summary>
        public InstanceSettingsModel Settings { get; }
        /// <summary>
        /// The original instance settings for this data model before any changes were made
        /// </summary>
        public CoreSettings OriginalValues { get; set; }

        /// <summary>
        /// Apply changes made to the database settings so they take effect immediately
        /// </summary>
        public void ApplyDatabaseSettings()
        {
            // The settings are pushed into the in-memory instance before validation, so even
            // invalid settings are applied.
            UpdateServer();

            // Is this a valid flow connect URL?
            var flow = new FlowConnect(Settings.FlowUrl);
            string dbName = flow.GetPreferences().GetValue("DBName");
            string dbLocation = flow.GetPreferences().GetValue("DBLocation");
            // The player is refreshed before validation runs, so this happens whether or not the
            // settings turn out to be valid.
            InstanceModel?.RefreshPlayer();

            // Empty preference values mean the URL did not give usable database details. The
            // checks stop at the first failure, and IsModified stays true after a failure.
            if (dbName == "" || dbLocation == "")
            {
                Status = $"Invalid Flow URL: {Settings.FlowUrl}";
                IsValid = false;
                return;
            }

            // Is it using valid flow credentials (i.e. correct user ID and passwords)?
            if (!ContentGroups.ValidateFlowCredentials(Settings.FlowUrl, Settings.User, Settings.Password))
            {
                Status = "Invalid Flow Credentials";
                IsValid = false;
                return;
            }

            // Is it a valid database?
            switch (BackingStore.ValidateDataServer(Settings.BackingStore))
            {
                // A value outside these cases leaves Status and IsValid as they were before.
                case DataServerValidation.Unreachable:
                    Status = $"Failed to connect to {dbLocation}";
                    IsValid = false;
                    break;

                case DataServerValidation.Unknown:
                    Status = "Failed to connect!";
                    IsValid = false;
                    break;

                case DataServerValidation.AuthenticationFailed:
                    Status = $"Database {dbName} on {dbLocation} does not exist.";
                    IsValid = false;
                    break;

                case DataServerValidation.UnsupportedVersion:
                    Status = $"Warning! Database {dbName} on {dbLocation} is out of date. Version {Instance.RequiredDataVersion} required.";
                    IsValid = false;
                    break;

                case DataServerValidation.Valid:
                    Status = $"Connected to {dbName} on {dbLocation}.";
                    IsValid = true;
                    break;
            }

            // IsModified is only cleared once the database check has run, whatever its result.
            IsModified = false;
        }
        /// <summary>
        /// Revert back to the backing store before any changes were made
        /// </summary>
        public void Revert()
        {
            // Clearing the flag first does not stick, because each setter below raises
            // PropertyChanged and sets it back to true.
            IsModified = false;
            Settings.FlowUrl = OriginalValues.FlowSettings.FlowUrl;
            Settings.User = OriginalValues.FlowSettings.User;
            // Only the flow URL, user and password are restored, and any other setting in the
            // snapshot is left as it is.
            Settings.Password = OriginalValues.FlowSettings.Password;
            UpdateServer();
        }
        /// <summary>
        /// Update the curent instance (in memory) with the settings values
        /// </summary>
        public void UpdateServer() { BackingStore.UpdateServer(Settings.BackingStore); }

        /// <summary>
        /// True if the model is currently busy validating data, false otherwise
        /// </summary>
        public bool IsBusy { get { return _IsBusy; } set { _IsBusy = value; NotifyPropertyChanged(nameof(IsBusy)); } }

        /// <summary>
        /// True if the settings are valid, false otherwise
        /// </summary>
        public bool IsValid { get { return _IsValid; } set { _IsValid = value; NotifyPropertyChanged(nameof(IsValid)); } }

        /// <summary>
        /// True if any settings have changed since the last ApplyDatabaseSettings, False otherwise
        /// </summary>
        public bool IsModified { get { return _IsModified; } set { _IsModified = value; NotifyPropertyChanged(nameof(IsModified)); } }

        /// <summary>
        /// Current verfication status for the instance
        /// </summary>
        public string Status { get { return _Status; } set { _Status = value; NotifyPropertyChanged(nameof(Status)); } }

        /// <summary>
        /// Command to execute ApplyDatabaseSettings
        /// </summary>
        public ICommand ApplyDatabaseSettingsCommand { get; set; }
        /// <summary>
        /// Command to execute RevertDatabaseSettings
        /// </summary>
        public ICommand RevertDatabaseSettingsCommand { get; set; }
    }
}
