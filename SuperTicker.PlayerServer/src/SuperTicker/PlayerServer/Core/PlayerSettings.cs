using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Settings for a Core Player instance
    /// </summary>
    public class PlayerSettings
    {
        public PlayerSettings()
        {
            Name = Environment.MachineName;
            ProjectFolder = @"D:\Chameleon";
            if ( !Directory.Exists( @"D:\" ) )
                ProjectFolder = @"C:\Chameleon";
            SocialMediaExpiryHours = 0;
            AutoOnline = false;
        }


        /// <summary>
        /// The player Name must match an existing player in the CTE
        /// </summary>
        [XmlElement( "name" )]
        public string Name { get; set; }


        /// <summary>
        /// Local path to the on-disk location for action CPM's that will be synchronized from the database.
        /// </summary>
        [XmlElement( "projectFolder" )]
        public string ProjectFolder { get; set; }


        /// <summary>
        /// The WCF server hosting the player can be overridden here.
        /// </summary>
        [XmlElement( "server" )]
        public string PlayerServer { get; set; }


        /// <summary>
        /// Porot number for the WCF server hosting the player can be overridden.
        /// </summary>
        [XmlElement( "port" )]
        public int PlayerPort { get; set; }


        /// <summary>
        /// Tcp endpoint name of the WCF server hosting the player can be overridden.
        /// </summary>
        [XmlElement( "endpoint" )]
        public string PlayerEndpoint { get; set; }


        /// <summary>
        /// Whether or not the player should automatically take itself online when it starts.
        /// </summary>
        [XmlElement( "autoOnline" )]
        public bool AutoOnline { get; set; }
        [XmlIgnore]
        public bool PlayerPortSpecified { get { return this.PlayerPort > 0; } }


        /// <summary>
        /// Social media connector time in hours until items are invalidated and removed from the database.
        /// A value of zero (0) will not expire items.
        /// </summary>
        [XmlElement( "socialMediaExpiryHours" )]
        public int SocialMediaExpiryHours { get; set; }
    }
}
