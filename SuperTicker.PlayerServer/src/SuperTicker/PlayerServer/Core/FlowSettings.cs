/*
 * Holds the connection settings for the Flow data service and stores the password only as
 * encrypted bytes. SecurePassword is what XML serialization writes as the "password" attribute.
 * The ignored Password string converts to and from it through one shared static Encryption
 * instance, which is guarded by a lock.
 */
using System.Text;
using System.ServiceModel.Configuration;
using System.Xml.Serialization;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Settings for the Flow Data Connection
    /// </summary>
    public class FlowSettings
    {
        private static readonly byte[] Key = new byte[32];
        private static readonly byte[] Vector = new byte[16];
        /// <summary>
        /// One Encryption instance built from Key and Vector is shared by every FlowSettings, and
        /// both of its calls here run inside cryptoLock.
        /// </summary>
        private static readonly NormeVex.Encryption Crypto = new NormeVex.Encryption( Key, Vector );

        private static readonly object cryptoLock = new object();

        public FlowSettings()
        {
            // XmlSerializer runs this constructor first, so this value stays when the XML has no
            // timeout attribute.
            this.Timeout = 15;
        }

        [XmlAttribute( "flowUrl" )]
        public string FlowUrl { get; set; }

        [XmlAttribute( "user" )]
        public string User { get; set; }

        [XmlAttribute( "password" )]
        public byte[] SecurePassword { get; set; }


        [XmlIgnore]
        public string Password
        {
            get
            {
                // With no stored bytes the getter returns an empty string, but if decryption
                // returns null the getter returns null.
                if ( this.SecurePassword == null ) return string.Empty;
                lock ( cryptoLock )
                {
                    var decrypted = Crypto.Decrypt( SecurePassword, true );
                    return decrypted == null ? null : Encoding.Unicode.GetString( decrypted );
                }
            }
            set
            {
                // Setting null or empty clears the bytes, so reading back gives string.Empty, not
                // null.
                if ( string.IsNullOrEmpty( value ) )
                {
                    this.SecurePassword = null;
                    return;
                }

                lock ( cryptoLock )
                {
                    // Text is encoded as UTF-16 to match the getter's decoding, so both sides must
                    // change together.
                    this.SecurePassword = Crypto.Encrypt( Encoding.Unicode.GetBytes( value ) );
                }
            }
        }


        [XmlAttribute( "timeout" )]
        public int Timeout { get; set; }
    }
}
