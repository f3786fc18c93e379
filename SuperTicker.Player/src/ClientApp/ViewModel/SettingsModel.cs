/*
 * Wraps the persisted Settings for the view with one SdiInstanceSettingsModel per instance.
 * Construction loads settings from disk unless some are passed in, makes sure each instance has a
 * ChangeShow automation shortcut, and wraps the instances. Setting InstanceSettings moves
 * PropertyChanged subscriptions to the new list and rebuilds the backing array, and any change
 * raised by an instance model saves the whole Settings file.
 */
namespace SuperTicker.Player.ClientApp.ViewModel
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using PlayerServer.Core;
    using NormeVex.ViewModel;
    using ClientApp.Model;
    using Common.ViewModel;

    public class SettingsModel : ModelBase<Settings>
    {
        public SettingsModel(Settings data = null) : base(data ?? Settings.LoadSettings())
        {
            var instanceModels = new List<SdiInstanceSettingsModel>();
            foreach (var settings in BackingStore.InstanceSettings)
            {
                // always create this shortcut if not defined
                var showShortcut = settings.AutomationCommands.FirstOrDefault(x => x.Command == AutomationCommand.ChangeShow);
                // Added only when missing, so an existing ChangeShow shortcut with its chosen keys
                // is kept; a new one defaults to F6.
                if (showShortcut == null)
                {
                    showShortcut = new CommandShortcut
                             {
                                 Command = AutomationCommand.ChangeShow,
                                 GpiDeviceIndex = -1,
                                 GpiIndex = -1,
                                 Hotkey = Key.F6,
                                 Text = "<show:#>"
                             };
                    // The extended array is assigned back, so the shortcut is in the settings
                    // object before the instance model wraps it.
                    settings.AutomationCommands = settings.AutomationCommands.AddToArray(showShortcut);
                }

                instanceModels.Add(new SdiInstanceSettingsModel(settings));
            }
            InstanceSettings = instanceModels;
        }

        public void Save()
        {
            Settings.SaveSettings(BackingStore);
        }

        private void SubSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Save();
        }

        private List<SdiInstanceSettingsModel> _InstanceSettings { get; set; }

        public List<SdiInstanceSettingsModel> InstanceSettings
        {
            get { return _InstanceSettings; }
            set
            {
                // Handlers move only when the list object changes, so reassigning the same list
                // does not subscribe twice.
                if (!ReferenceEquals(_InstanceSettings, value))
                {
                    if (_InstanceSettings != null)
                    {
                        foreach (var setting in _InstanceSettings)
                        {
                            setting.PropertyChanged -= SubSettingChanged;
                        }
                    }

                    _InstanceSettings = value;

                    if (_InstanceSettings != null)
                    {
                        foreach (var setting in _InstanceSettings)
                        {
                            setting.PropertyChanged += SubSettingChanged;
                        }
                    }
                }

                // These run even for the same list, so reassigning it after editing its contents
                // refreshes the backing array.
                NotifyPropertyChanged("InstanceSettings");
                this.UpdateBackingStore();
            }
        }

        public override void UpdateBackingStore()
        {
            // Stores an empty array instead of null, keeping BackingStore.InstanceSettings safe
            // for the constructor's loop.
            if (_InstanceSettings == null || _InstanceSettings.Count == 0)
            {
                this.BackingStore.InstanceSettings = new SdiInstanceSettings[0];
                return;
            }
            this.BackingStore.InstanceSettings = InstanceSettings.Select(x=>x.SdiBackingStore).ToArray();
        }
    }
}
