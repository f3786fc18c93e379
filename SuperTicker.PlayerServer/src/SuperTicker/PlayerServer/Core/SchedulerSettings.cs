using System.Xml.Serialization;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Represents the scheduler subsystem within a configured PlayerServer instance.
    /// </summary>
    public class SchedulerSettings
    {
        public SchedulerSettings()
        {
            this.Enabled = false;
            this.Interval = 30;
        }


        /// <summary>
        /// Whether or not the scheduler is enabled and pushing items to the database.
        /// </summary>
        [XmlAttribute( "enabled" )]
        public bool Enabled { get; set; }


        /// <summary>
        /// Interval between data inserts in seconds.
        /// </summary>
        [XmlAttribute( "interval" )]
        public int Interval { get; set; }
    }
}
