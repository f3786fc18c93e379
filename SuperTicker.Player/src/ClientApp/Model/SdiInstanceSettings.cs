/*
 * Holds the settings of one SDI output instance, layered on CoreSettings. The player host, port
 * and endpoint properties store nothing themselves: each reads and writes a PlayerSettings field
 * and falls back to localhost or the matching ServerSettings value when that field is unset. The
 * default constructor fills in startup values, and the copy constructor duplicates an existing
 * instance.
 */
namespace SuperTicker.Player.ClientApp.Model
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using ClientAPI;
    using PlayerServer.Core;

    public class SdiInstanceSettings : CoreSettings, IGraphicSettings
    {
        public SdiInstanceSettings()
        {
            ServerSettings.Port = 80;
            ServerSettings.Endpoint = DefaultEndpoint;
            PlayerSettings.Name = Environment.MachineName + " XP";
            PlayerSettings.ProjectFolder = @"D:\Projects";
            PlayerSettings.AutoOnline = false;

            // clear custom data connection
            this.CustomDataHost = null;
            // ServerSettings.Port is set first, so this copies 80 into PlayerSettings.PlayerPort;
            // in the other order it would copy the earlier port value.
            this.CustomDataPort = ServerSettings.Port;
            this.CustomDataEndpoint = null;
            this.DeviceIndex = 0;
            this.LayerOffset = 0;
        }

        public SdiInstanceSettings(SdiInstanceSettings original) : base(original)
        {
            // Copying goes through the getters, so an original with a null host or endpoint gives
            // the copy the resolved values: with the defaults, "localhost" and "Ticker" are set
            // explicitly instead of null.
            this.CustomDataHost = original.CustomDataHost;
            this.CustomDataPort = original.CustomDataPort;
            this.CustomDataEndpoint = original.CustomDataEndpoint;
            this.DeviceIndex = original.DeviceIndex;
            this.LayerOffset = original.LayerOffset;
        }

        [DisplayName("Player Host Name")]
        [XmlIgnore]
        public string CustomDataHost
        {
            get { return PlayerSettings.PlayerServer ?? "localhost"; }
            set { PlayerSettings.PlayerServer = value; }
        }

        [DisplayName("Player Port")]
        [XmlIgnore]
        public int CustomDataPort
        {
            get
            {
                // An unspecified player port reads as the server port, e.g. 80 with the defaults.
                if (!PlayerSettings.PlayerPortSpecified)
                {
                    return ServerSettings.Port;
                }
                return PlayerSettings.PlayerPort;
            }
            set { PlayerSettings.PlayerPort = value; }
        }

        [DisplayName("Player Endpoint")]
        [XmlIgnore]
        public string CustomDataEndpoint
        {
            get { return PlayerSettings.PlayerEndpoint ?? ServerSettings.Endpoint; }
            set { PlayerSettings.PlayerEndpoint = value; }
        }

        [DisplayName("Device Index")]
        public int DeviceIndex { get; set; }

        [DisplayName("Layer Offset")]
        public int LayerOffset { get; set; }
        
        [DisplayName("Default Project Folder")]
        [XmlIgnore]
        public string DefaultProjectFolder
        {
            get { return PlayerSettings.ProjectFolder; }
        }

        [DisplayName("Always Online")]
        [XmlIgnore]
        public bool AlwaysOnline
        {
            get { return PlayerSettings.AutoOnline; }
        }

        /// <summary>
        /// Writable, so a change affects every instance built afterwards by the default
        /// constructor.
        /// </summary>
        public static string DefaultEndpoint = "Ticker";
    }
}
