using System.Xml.Serialization;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Represents configuration settings for a Server instance.
    /// </summary>
    public class ServerSettings
    {
        public ServerSettings()
        {
            this.Port = 80;
            this.SecurePort = 0;
            this.Endpoint = "webplayer";
            this.AutoStart = true;
            this.ApiEnabled = false;
            this.ApiPort = 8108;
            this.ApiEndpoint = "chameleon.tcp.WCF";
        }


        /// <summary>
        /// Server port on which the server will listen.  If unspecified, the port defaults to 80.
        /// </summary>
        [XmlElement( "port" )]
        public int Port { get; set; }


        /// <summary>
        /// Server secure port on which the server will listen.  If unspecified, the port will be 0.
        /// </summary>
        [XmlElement( "securePort" )]
        public int SecurePort { get; set; }


        /// <summary>
        /// Server endpoint name.  This name is effectively a namespace.
        /// If unspecified, the endpoint defaults to "webplayer".
        /// </summary>
        [XmlElement( "endpoint" )]
        public string Endpoint { get; set; }


        /// <summary>
        /// Whether or not the Server will start automatically when the service starts.
        /// </summary>
        [XmlElement( "autostart" )]
        public bool AutoStart { get; set; }


        /// <summary>
        /// Whether or not the server should be running the WCF API on the local machine.
        /// </summary>
        [XmlElement( "apiEnabled" )]
        public bool ApiEnabled { get; set; }


        /// <summary>
        /// API tcp port
        /// </summary>
        [XmlElement( "apiPort" )]
        public int ApiPort { get; set; }


        /// <summary>
        /// API Endpoint name for the Chameleon WCF API
        /// </summary>
        [XmlElement( "apiEndpoint" )]
        public string ApiEndpoint { get; set; }
    }
}
