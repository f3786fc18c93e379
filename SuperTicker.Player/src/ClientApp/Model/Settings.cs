/*
 * Stores the application settings as one XML file in a common application-data folder and offers
 * static helpers to load, save, read and update it. Each helper loads a fresh copy from disk, so
 * edits to a returned object reach the file only through SaveSettings or an UpdateSettings
 * callback that returns true.
 */
namespace SuperTicker.Player.ClientApp.Model
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using BLSoft;
    using NormeVex;
    using NormeVex.ViewModel;

    [Serializable]
    public class Settings : Serializable
    {
        public Settings()
        {
            // Default log mask of four ErrorLogType flags, stored as a long in the "log"
            // attribute.
            LogSetting = (long)(ErrorLogType.Error | ErrorLogType.Warning | ErrorLogType.Debug | ErrorLogType.Exception);
            // An empty array rather than null, so a new Settings can be enumerated without a null
            // check.
            InstanceSettings = new SdiInstanceSettings[0];
        }

        public static string Filename { get { return Path.Combine(Utilities.BaseCommonAppPath("Chameleon"), "xpr_settings.xml"); } }

        public static Settings LoadSettings()
        {
            return SettingsManager<Settings>.LoadSettings(Filename, true);
        }

        public static bool SaveSettings(Settings settings)
        {
            var dir = Path.GetDirectoryName(Filename);
            // The folder is created first so saving does not fail when it does not exist yet.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return SettingsManager<Settings>.SaveSettings(settings, Filename);
        }

        public static void ReadSettings(Action<Settings> read)
        {
            var settings = LoadSettings();
            read(settings);
        }

        public static void UpdateSettings(Func<Settings, bool> update)
        {
            var settings = LoadSettings();
            if (update(settings))
            {
                SaveSettings(settings);
            }
        }

        [XmlArray("instances")]
        [XmlArrayItem("instance")]
        public SdiInstanceSettings[] InstanceSettings { get; set; }

        [XmlAttribute("log")]
        public long LogSetting { get; set; }
    }
}
