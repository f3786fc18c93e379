/*
 * Exposes a wrapped CommandShortcut's fields for binding: every property reads from the wrapped
 * object, and every setter writes straight into it and then raises a change notification, even
 * when the value is unchanged.
 */
using System.Windows.Input;
using NormeVex.ViewModel;
using SuperTicker.PlayerServer.Core;

namespace SuperTicker.Player.Common.ViewModel
{
	public class CommandShortcutModel : ModelBase<CommandShortcut>
	{
		/// <summary>
		/// Starts from a new, default CommandShortcut; the add-shortcut action in
		/// InstanceAutomationModel creates shortcuts this way.
		/// </summary>
		public CommandShortcutModel()
			: base(new CommandShortcut())
		{

		}

		/// <summary>
		/// Wraps an existing shortcut, so changes made here land in that same object.
		/// </summary>
		public CommandShortcutModel(CommandShortcut data)
			:base(data)
		{ }

		public AutomationCommand Command
		{
			get { return BackingStore.Command; }
			set
			{
				BackingStore.Command = value;
				NotifyPropertyChanged(nameof(Command));
			}
		}

		public int GpiDeviceIndex
		{
			get { return BackingStore.GpiDeviceIndex; }
			set
			{
				BackingStore.GpiDeviceIndex = value;
				NotifyPropertyChanged(nameof(GpiDeviceIndex));
			}
		}

		public int GpiIndex
		{
			get { return BackingStore.GpiIndex; }
			set
			{
				BackingStore.GpiIndex = value;
				NotifyPropertyChanged(nameof(GpiIndex));
			}
		}

		public Key Hotkey
		{
			get { return BackingStore.Hotkey; }
			set
			{
				BackingStore.Hotkey = value;
				NotifyPropertyChanged(nameof(Hotkey));
			}
		}

		public ModifierKeys HotkeyModifiers
		{
			get { return BackingStore.HotkeyModifiers; }
			set
			{
				BackingStore.HotkeyModifiers = value;
				NotifyPropertyChanged(nameof(HotkeyModifiers));
			}
		}

		public string Text
		{
			get { return BackingStore.Text; }
			set
			{
				BackingStore.Text = value;
				NotifyPropertyChanged(nameof(Text));
			}
		}
	}
}
