using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using DM = NormeVex;
using DMUA = NormeVex.Automation;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// The primary object used as configuration for a player instance.
    /// </summary>
    [XmlRoot("configuration")]
    public class CoreSettings
    {
        public CoreSettings()
        {
            this.Name = "New Player";

            this.FlowSettings = new FlowSettings();
            this.SerialSettings = new DMUA.SerialPortSettings();
            this.IPSettings = new DMUA.TcpSettings();
            this.ServerSettings = new ServerSettings();
            this.PlayerSettings = new PlayerSettings();
            this.AutomationCommands = new[] {
                new CommandShortcut() { Command = AutomationCommand.ResetContent, GpiDeviceIndex = -1, GpiIndex = -1, Text = "<reset>" },
                new CommandShortcut() { Command = AutomationCommand.Online, GpiDeviceIndex = -1, GpiIndex = -1, Hotkey = System.Windows.Input.Key.F3, Text = "<online>" },
                new CommandShortcut() { Command = AutomationCommand.Offline, GpiDeviceIndex = -1, GpiIndex = -1, Hotkey = System.Windows.Input.Key.F4, Text = "<offline>" },
                new CommandShortcut() { Command = AutomationCommand.Clear, GpiDeviceIndex = -1, GpiIndex = -1, Hotkey = System.Windows.Input.Key.F5, Text = "<clear>" },
                new CommandShortcut() { Command = AutomationCommand.ChangeShow, GpiDeviceIndex = -1, GpiIndex = -1, Hotkey= System.Windows.Input.Key.F6, Text = "<show:#>" },
            };
            this.SchedulerSettings = new SchedulerSettings();
        }

        /// <summary>
        /// Constructs a new instance by copying, which breaks references.
        /// </summary>
        /// <param name="original">The structure to copy from.</param>
        public CoreSettings( CoreSettings original )
            : this()
        {
            this.Name = original.Name;

            this.FlowSettings = new FlowSettings()
            {
                FlowUrl = original.FlowSettings.FlowUrl,
                User = original.FlowSettings.User,
                Password = original.FlowSettings.Password,
                Timeout = original.FlowSettings.Timeout,
            };

            this.PlayerSettings = new PlayerSettings()
            {
                Name = original.PlayerSettings.Name,
                ProjectFolder = original.PlayerSettings.ProjectFolder,
                SocialMediaExpiryHours = original.PlayerSettings.SocialMediaExpiryHours,
                PlayerServer = original.PlayerSettings.PlayerServer,
                PlayerPort = original.PlayerSettings.PlayerPort,
                AutoOnline = original.PlayerSettings.AutoOnline,
            };

            this.ServerSettings = new ServerSettings()
            {
                Port = original.ServerSettings.Port,
                SecurePort = original.ServerSettings.SecurePort,
                Endpoint = original.ServerSettings.Endpoint,
            };

            this.SerialSettings = new DMUA.SerialPortSettings()
            {
                PortName = original.SerialSettings.PortName,
                BaudRate = original.SerialSettings.BaudRate,
                DataBits = original.SerialSettings.DataBits,
                StopBits = original.SerialSettings.StopBits,
                Parity = original.SerialSettings.Parity,
                Enabled = original.SerialSettings.Enabled
            };

            this.IPSettings = new DMUA.TcpSettings()
            {
                Enabled = original.IPSettings.Enabled,
                Host = original.IPSettings.Host,
                Port = original.IPSettings.Port,
                RetryInterval = original.IPSettings.RetryInterval,
                ServerMode = original.IPSettings.ServerMode,
            };

            this.SchedulerSettings = new SchedulerSettings()
            {
                Enabled = original.SchedulerSettings.Enabled,
                Interval = original.SchedulerSettings.Interval,
            };

            if ( original.AutomationCommands != null )
            {
                var commands = (
                    from c in original.AutomationCommands
                    select c ).ToList();
                if ( commands != null )
                    this.AutomationCommands = commands.ToArray();
            }
        }


        /// <summary>
        /// Creates a new configuration instance based on the given parameters.
        /// </summary>
        /// <param name="playerName">[CTE] Player name... looked up on the connected database to populate player display settings.</param>
        /// <param name="endpoint">WCF endpoint name for publishing the server.</param>
        /// <param name="serverport">WCF port for publishing the server.</param>
        public CoreSettings( string playerName, string endpoint, int serverport )
            : this()
        {
            this.PlayerSettings.Name = playerName;
            this.ServerSettings.Endpoint = endpoint;
            this.ServerSettings.Port = serverport;
        }


        /// <summary>
        /// Creates a new instance and copies this instance into it.
        /// </summary>
        /// <returns></returns>
        public CoreSettings Clone()
        {
            return new CoreSettings( this );
        }

        /// <summary>
        /// Player name for configuration files
        /// </summary>
        [XmlAttribute( "name" )]
        public string Name { get; set; }


        /// <summary>
        /// Configuration node containing entries for the connection with RMFlow
        /// </summary>
        [XmlElement( "flow_settings" )]
        public FlowSettings FlowSettings { get; set; }


        /// <summary>
        /// Configuration node containing entries for Automation over serial
        /// </summary>
        [XmlElement( "serial_settings" )]
        public DMUA.SerialPortSettings SerialSettings { get; set; }


        /// <summary>
        /// Configuration node containing entries for Automation over TCP/IP
        /// </summary>
        [XmlElement( "ip_settings" )]
        public DMUA.TcpSettings IPSettings { get; set; }


        /// <summary>
        /// Configuration node containing entries for publishing a player server
        /// </summary>
        [XmlElement( "server_settings" )]
        public ServerSettings ServerSettings { get; set; }


        /// <summary>
        /// Configuration node containing entries for publishing a player
        /// </summary>
        [XmlElement( "player_settings" )]
        public PlayerSettings PlayerSettings { get; set; }


        /// <summary>
        /// Configuration node containing entries for the scheduler
        /// </summary>
        [XmlElement( "scheduler_settings" )]
        public SchedulerSettings SchedulerSettings { get; set; }


        /// <summary>
        /// List of keyboard hotkeys and their registered commands.
        /// </summary>
        [XmlArray( "automation_commands" )]
        [XmlArrayItem( "automation_command" )]
        public CommandShortcut[] AutomationCommands { get; set; }
    }
}
