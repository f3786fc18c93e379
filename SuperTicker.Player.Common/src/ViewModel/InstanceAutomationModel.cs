/*
 * Binds an instance's automation settings to commands for adding or removing shortcut models and
 * for switching serial and IP control on or off. Shortcut changes go to the settings' model list,
 * which is then pushed back to the settings' backing store. The on/off commands flip a settings
 * flag and then ask the wrapped instance to update that connection.
 */
using System.Collections.Generic;
using System.Windows.Input;
using NormeVex;
using NormeVex.ViewModel;
using SuperTicker.PlayerServer.Core;

namespace SuperTicker.Player.Common.ViewModel
{
	public class InstanceAutomationModel : ModelBase<Instance>
    {
		#region constructor

		public InstanceAutomationModel(Instance instance, InstanceSettingsModel settings)
			: base(instance)
		{
			Settings = settings;

			AddShortcutCommand = new DelegateCommand(x =>
			{
				Settings.AutomationCommands.Add(new CommandShortcutModel());
				// Rebuilds the stored shortcut list from the model list after each add, so both
				// hold the same entries.
				Settings.BackingStore.AutomationCommands = UpdateBackingStore<CommandShortcutModel, CommandShortcut>(Settings.AutomationCommands);
			}, false);

			RemoveShortcutCommand = new DelegateCommand(x =>
			{
				// The parameter is cast with as, so a missing or non-shortcut argument removes
				// nothing and the stored list is left untouched.
				if(Settings.AutomationCommands.Remove(x as CommandShortcutModel))
				{
					Settings.BackingStore.AutomationCommands = UpdateBackingStore<CommandShortcutModel, CommandShortcut>(Settings.AutomationCommands);
				}
			}, false);

			StartSerialCommand = new DelegateCommand(x =>
			{
				Settings.SerialSettings.IsEnabled = true;
				BackingStore.UpdateSerial();
			}, false);

			StopSerialCommand = new DelegateCommand(x =>
			{
				Settings.SerialSettings.IsEnabled = false;
				BackingStore.UpdateSerial();
			}, false);

			StartIPCommand = new DelegateCommand(x =>
			{
				Settings.IPSettings.IsEnabled = true;
				BackingStore.UpdateIP();
			}, false);

			StopIPCommand = new DelegateCommand(x =>
			{
				Settings.IPSettings.IsEnabled = false;
				BackingStore.UpdateIP();
			}, false);
		}

		#endregion

		#region properties

		public InstanceSettingsModel Settings { get; set; }

		#endregion

		public ICommand AddShortcutCommand { get; set; }
        public ICommand RemoveShortcutCommand { get; set; }
		public ICommand StartSerialCommand { get; set; }
		public ICommand StopSerialCommand { get; set; }
		public ICommand StartIPCommand { get; set; }
		public ICommand StopIPCommand { get; set; }
    }
}
