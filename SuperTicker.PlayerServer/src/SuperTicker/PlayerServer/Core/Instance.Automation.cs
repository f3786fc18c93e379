using NormeVex.Automation;
using BLSoft;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SuperTicker.PlayerServer.Core
{
	#region Public Automation API
	public partial class Instance
	{
		/// <summary>
		/// Brings every automation source in line with the current settings. The command maps are
		/// rebuilt last, so input that arrives during startup can be matched against stale maps.
		/// </summary>
		public void UpdateAutomationState()
		{
			// Intialize all (or teardown serial port monitor)
			UpdateSerial();

			// Initialize all (or teardown ip monitor)
			UpdateIP();

			// Set / Remove global hotkeys
			UpdateHotkeys();

			// Parse each instance's commands and populate command map
			UpdateCommands();
		}
	}
	#endregion

	#region Serial Automation
	public partial class Instance
	{
		#region Properties
		public SerialPortMonitor Monitor { get; private set; }
		#endregion 

		#region Events
		public event EventHandler<AutomationStatusChangedEventArgs> OnSerialStatusChanged;
		#endregion 

		public void UpdateSerial()
		{
			if (Settings.SerialSettings.Enabled)
			{
				StartSerial();
			}
			else
			{
				StopSerial();
			}
		}

		/// <summary>
		/// Start the serial monitor.
		/// </summary>
		/// <returns>True if it's up, otherwise False.</returns>
		private bool StartSerial()
		{
			//build server
			if (Monitor == null)
			{
				Monitor = new SerialPortMonitor();
				// The settings are copied when the monitor is built. Later changes to the serial
				// settings take effect only after a stop and a fresh start.
				Monitor.SerialSettings = new SerialPortSettingsModel(Settings.SerialSettings);

				Monitor.OnIncomingData += HandleSerialData;

				Monitor.PropertyChanged += (s, e) =>
				{
					if (string.Equals(e.PropertyName, "IsConnected"))
					{
						if (OnSerialStatusChanged != null)
						{
							OnSerialStatusChanged(this, new AutomationStatusChangedEventArgs { IsConnected = Monitor.IsConnected });
						}

						//clear stale data from the databuffer
						if (!Monitor.IsConnected)
						{
							// A disconnect drops any partial command, so bytes from before the
							// drop cannot merge with new input.
							lock (dataBufferLock)
							{
								dataBuffer.Clear();
							}
						}
					}
				};
			}

			//open connection
			return (Monitor.IsConnected) ? true : Monitor.Connect();
		}

		/// <summary>
		/// Stop the serial monitor.
		/// </summary>
		private void StopSerial()
		{
			if (Monitor != null)
			{
				Monitor.Disconnect();
				// The monitor is disconnected and disposed before the reference is cleared, so the
				// next start builds a fresh instance and handler.
				Monitor.Dispose();
				Monitor = null;
			}
		}

		//Port_DataReceived is entered on an other thread, and sometimes this hits the recursion limit.
		//Putting data in the back works better.
		private void HandleSerialData(object sender, IncomingDataEventArgs e)
		{
			lock (dataBufferLock)
			{
				dataBuffer.AddRange(e.Data);
			}
			// Each chunk starts its own scan; the scans take the buffer one at a time.
			Task.Factory.StartNew(CheckForCommands);
		}

		/// <summary>
		/// Scans the buffered input for the earliest matching command, fires it, removes everything
		/// up to its end, then rescans for further commands. A scan holds the buffer's lock
		/// throughout, so scans started by chunks arriving together run one after another. Any
		/// exception is logged, and the bytes are then kept for the next scan.
		/// </summary>
		private void CheckForCommands()
		{
			try
			{
				string input = "";

				lock (dataBufferLock)
				{
					// Bytes outside ASCII decode as "?", so command text has to be ASCII.
					input = System.Text.ASCIIEncoding.ASCII.GetString(dataBuffer.ToArray());

					int foundIndex = 0;
					string showName = string.Empty;
					string foundCommand = null;
					// minIndex starts past the last possible match position, so any real match is
					// lower.
					int minIndex = input.Length;

					//find the command that appears first in input
					lock (commandMapLock)
					{
						foreach (var command in CommandMap)
						{
							// Keys are taken literally; each "#" becomes a lazy capture of the show
							// name.
							string pattern = Regex.Escape(command.Key);
							if (pattern.Contains("\\#"))
								pattern = pattern.Replace("\\#", "(.+?)");

							var match = Regex.Match(input, pattern);

							if (match.Success)
							{
								if (command.Value == AutomationCommand.ChangeShow)
								{
									// The show name is taken from any ChangeShow match, even one that is
									// not the earliest. It can then come from a different command than
									// foundCommand.
									showName = match.Groups[1].Value;
								}

								if (match.Index < minIndex)
								{
									foundCommand = command.Key;
									minIndex = match.Index;
								}
							}
						}
					}

					if (foundCommand != null)
					{
						int cmdLength = foundCommand.Length;
						// The consumed length is the literal key with "#" swapped for the captured
						// name. For example, "SHOW#;" with the name "News" consumes 9 characters.
						if (!string.IsNullOrEmpty(showName) && foundCommand.Contains("#"))
						{
							// If it's a "#" command, replace the "#" with the show name
							// We need to do this in order for software that uses serial control (tx9 etc) to be
							// able to delete the command from the output they were sending to the serial port.
							string replacementString = foundCommand.Replace("#", showName);
							cmdLength = replacementString.Length;
						}

						foundIndex = minIndex + cmdLength;

						ProcessCommand(foundCommand, showName);

						// foundIndex is 0 only for an empty key at index 0. The guard stops endless
						// rescans in that case.
						if (foundIndex > 0)
						{
							//remove the data in the buffer that contains the discovered command
							lock (dataBufferLock)
							{
								dataBuffer.RemoveRange(0, foundIndex);
							}
							Task.Factory.StartNew(CheckForCommands);
						}
					}
				}
			}
			catch (Exception e)
			{
				ErrorLog.Log("CheckForCommands", e);
			}
		}
	}
	#endregion

	#region IP Automation
	public partial class Instance
	{
		#region Properties
		public TcpMonitor TcpMonitor
		{
			get;
			private set;
		}
		#endregion 

		#region Events
		public event EventHandler<AutomationStatusChangedEventArgs> OnIPStatusChanged;
		#endregion 

		public void UpdateIP()
		{
			if (Settings.IPSettings.Enabled)
			{
				StartIP();
			}
			else
			{
				StopIP();
			}
		}

		/// <summary>
		/// Start the tcp monitor.
		/// </summary>
		/// <returns>True if it's up, otherwise False.</returns>
		private bool StartIP()
		{
			//build server
			if (TcpMonitor == null)
			{
				// As with serial, the TCP settings are copied when the monitor is built.
				TcpMonitor = new TcpMonitor(new TcpSettingsModel(Settings.IPSettings));

				// TCP data shares the serial buffer and parser, so bytes from both sources
				// interleave in one stream.
				TcpMonitor.OnIncomingData += HandleSerialData;

				TcpMonitor.PropertyChanged += (s, e) =>
				{
					if (string.Equals(e.PropertyName, "IsRunning"))
					{
						if (OnIPStatusChanged != null)
						{
							OnIPStatusChanged(this, new AutomationStatusChangedEventArgs { IsConnected = TcpMonitor.IsRunning });
						}
					}
				};
			}

			//open connection
			return (TcpMonitor.IsRunning) ? true : TcpMonitor.Start();
		}

		/// <summary>
		/// Stop the tcp monitor.
		/// </summary>
		private void StopIP()
		{
			if (TcpMonitor != null)
			{
				TcpMonitor.Stop();
				TcpMonitor.Dispose();
				TcpMonitor = null;
			}
		}
	}
	#endregion

	#region Hotkey Automation
	public partial class Instance
	{
		public void UpdateHotkeys()
		{
		}

		private void RegisterHotkey(System.Windows.Input.Key key, System.Windows.Input.ModifierKeys modifiers, string command)
		{
		}

		private void UnregisterHotkey()
		{
		}
	}
	#endregion

	#region GPI Automation
	public partial class Instance
	{
		/// <summary>
		/// A GPI fires its mapped command on every call, whatever the state. Nothing filters for a
		/// rising edge.
		/// </summary>
		public void ProcessGPI(int deviceIndex, int gpiIndex, bool state)
		{
			//if the key is in the map, process the command
			AutomationCommand command;
			if (GpiCommandMap.TryGetValue(new Tuple<int, int>(deviceIndex, gpiIndex), out command))
			{
				ProcessCommand(command);
			}
			else
			{
				ErrorLog.Log(ErrorLogType.Info, string.Format("No GPI mapping for device #{0}, gpi #{1}. GPI ignored.", deviceIndex, gpiIndex));
			}
		}
	}
	#endregion

	#region Public Command Processing
	public partial class Instance
	{
		/// <summary>
		/// Rebuilds both maps from the settings. A repeated text or GPI pair makes Dictionary.Add
		/// throw, which leaves the maps only partly filled.
		/// </summary>
		public void UpdateCommands()
		{
			//clear the command map
			lock (commandMapLock)
			{
				GpiCommandMap.Clear();
				CommandMap.Clear();

				foreach (CommandShortcut shortcut in Settings.AutomationCommands)
				{
					// Shortcuts with empty text are skipped so that an empty pattern cannot match
					// all input.
					if (!string.IsNullOrEmpty(shortcut.Text))
					{
						CommandMap.Add(shortcut.Text, shortcut.Command);
					}
					if (shortcut.GpiDeviceIndexSpecified && shortcut.GpiIndexSpecified)
					{
						GpiCommandMap.Add(new Tuple<int, int>(shortcut.GpiDeviceIndex, shortcut.GpiIndex), shortcut.Command);
					}
				}
			}
		}
	}
	#endregion

	#region Private Command Processing
	public partial class Instance
	{
		private void ProcessGlobalHotkey(int keyId)
		{
		}

		private void ProcessCommand(string commandString, string showName = "")
		{
			//if the key is in the map, process the command
			AutomationCommand command;
			lock (commandMapLock)
			{
				if (CommandMap.TryGetValue(commandString, out command))
				{
					ErrorLog.Log(ErrorLogType.Debug, string.Format("Processing command for instance {0}: {1}", Settings.Name, commandString));
					// The command runs on a new task, so its event handlers run outside
					// commandMapLock and off the scanning thread.
					Task.Factory.StartNew(() => ProcessCommand(command, showName));
				}
				else
				{
					ErrorLog.Log(ErrorLogType.Debug, string.Format("Unknown command for instance {0}: {1}", Settings.Name, commandString));
				}
			}
		}

		/// <summary>
		/// Raises the event for the command. ShowName is filled only for ChangeShow, and commands
		/// with no handler do nothing.
		/// </summary>
		private void ProcessCommand(AutomationCommand command, string showName = "")
		{
			switch (command)
			{
				case AutomationCommand.Online:
					if (OnOnlineCommand != null)
					{
						OnOnlineCommand(this, EventArgs.Empty);
					}
					break;
				case AutomationCommand.Offline:
					if (OnOfflineCommand != null)
					{
						OnOfflineCommand(this, EventArgs.Empty);
					}
					break;
				case AutomationCommand.Clear:
					if (OnClearCommand != null)
					{
						OnClearCommand(this, EventArgs.Empty);
					}
					break;
				case AutomationCommand.ResetContent:
					if (OnResetCommand != null)
					{
						OnResetCommand(this, EventArgs.Empty);
					}
					break;
				case AutomationCommand.ChangeShow:
					if (OnShowChangeCommand != null)
					{
						OnShowChangeCommand(this, new ShowChangeEventArgs { ShowName = showName });
					}
					break;
				default:
					break;
			}
		}

		public event EventHandler OnOnlineCommand;
		public event EventHandler OnOfflineCommand;
		public event EventHandler OnClearCommand;
		public event EventHandler OnResetCommand;
		public event EventHandler<ShowChangeEventArgs> OnShowChangeCommand;

	}
	#endregion
}
