/*
 * Holds database connection settings that map to XML attributes, with defaults filled in by the
 * constructor. The password is kept only as encrypted bytes in SecurePassword. The Password
 * property encrypts on set and decrypts on get through one static cipher, serialized by a static
 * lock.
 */
using System;

namespace SuperTicker.PlayerServer.Core
{
    public class DatabaseSettings
    {
        /// <summary>
        /// Key and Vector feed the one cipher shared by every instance, so stored SecurePassword
        /// bytes are read back with the same pair they were written with.
        /// </summary>
        private static byte[] Key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                                 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                                 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            
        private static byte[] Vector = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

        private static NormeVex.Encryption Crypto = new NormeVex.Encryption(Key, Vector);

        /// <summary>
        /// Every instance and thread uses the same Crypto object, so both accessors lock on this
        /// before calling it.
        /// </summary>
        private static Object cryptoLock = new Object();


        public DatabaseSettings()
        {
            this.Server = "localhost";
            this.Database = "superticker";
            this.User = "Player";
            // Goes through the Password setter, so a new instance already holds the encrypted form
            // in SecurePassword.
            this.Password = "<database-password>";
            this.Port = 3306;
            this.Timeout = 15;
        }

        /// <summary>
        /// 服务器地址
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("server")]
        public string Server { get; set; }

        /// <summary>
        /// The XML attribute name differs from the property name.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("dataport")]
        public int Port { get; set; }
        /// <summary>
        /// 默认数据库
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("database")]
        public string Database { get; set; }
        /// <summary>
        /// 数据库登录用户名
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("user")]
        public string User { get; set; }

        /// <summary>
        /// 数据库登录密码
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("password")]
        public byte[] SecurePassword { get; set; }
        /// <summary>
        /// 超时时间
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("timeout")]
        public int Timeout { get; set; }

        /// <summary>
        /// 数据库登录密码（明文）
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Password
        {
            get
            {
                // No stored bytes reads as empty, which mirrors the setter: assigning "" stores
                // null and reading back gives "".
                if (SecurePassword == null)
                {
                    return string.Empty;
                }

                lock (cryptoLock)
                {
                    var decrypt = Crypto.Decrypt(SecurePassword, true);
                    if (decrypt == null)
                    {
                        // A null decryption result is returned as null, distinct from the empty
                        // string meaning no password.
                        return null;
                    }
                    // Must use the same UTF-16 encoding as the setter, or the round trip yields
                    // different text.
                    return System.Text.Encoding.Unicode.GetString(decrypt);
                }
            }
            set
            {
                // Null and empty both clear the stored bytes rather than encrypting nothing.
                if (string.IsNullOrEmpty(value))
                {
                    SecurePassword = null;
                    return;
                }

                lock (cryptoLock)
                {
                    SecurePassword = Crypto.Encrypt(System.Text.Encoding.Unicode.GetBytes(value));
                }
            }
        }
    }
}
