using NormeVex.Automation;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Describes a shortcut to an Automation Command, triggered by a hotkey combination or GPI.
    /// </summary>
    public class CommandShortcut
    {
        public CommandShortcut()
        {
            this.GpiDeviceIndex = -1;
            this.GpiIndex = -1;
        }


        /// <summary>
        /// Constructs a new instance by copying, which breaks references.
        /// </summary>
        /// <param name="original">The structure to copy from.</param>
        public CommandShortcut( CommandShortcut original )
        {
            this.Command = original.Command;
            this.GpiDeviceIndex = original.GpiDeviceIndex;
            this.GpiIndex = original.GpiIndex;
            this.Hotkey = original.Hotkey;
            this.HotkeyModifiers = original.HotkeyModifiers;
            this.Text = original.Text;
        }


        /// <summary>
        /// Gets or sets the automation command to trigger when this shortcut is activated.
        /// </summary>
        [XmlAttribute( "command" )]
        public AutomationCommand Command { get; set; }

        /// <summary>
        /// Gets or sets the index of the gpi device to look for in the automation device list.
        /// </summary>
        [XmlAttribute( "device_index" )]
        public int GpiDeviceIndex { get; set; }
        [XmlIgnore]
        public bool GpiDeviceIndexSpecified { get { return this.GpiDeviceIndex >= 0; } }

        /// <summary>
        /// Gets or sets the index of the GPI input on the GPI device to listen for.
        /// </summary>
        [XmlAttribute( "gpi_index" )]
        public int GpiIndex { get; set; }
        [XmlIgnore]
        public bool GpiIndexSpecified { get { return this.GpiIndex >= 0; } }

        /// <summary>
        /// Gets or sets the keyboard key to listen for.  Combine with modifiers for more control.
        /// </summary>
        [XmlAttribute( "hotkey" )]
        public Key Hotkey { get; set; }
        [XmlIgnore]
        public bool HotkeySpecified { get { return this.Hotkey > 0; } }

        /// <summary>
        /// Gets or sets modifier keys that must be pressed in conjunction with the main keyboard key to trigger this shortcut.
        /// </summary>
        [XmlAttribute( "hotkey_modifiers" )]
        public ModifierKeys HotkeyModifiers { get; set; }
        [XmlIgnore]
        public bool HotkeyModifiersSpecified { get { return this.HotkeyModifiers > 0; } }

        /// <summary>
        /// Gets or sets the text to send with the command.
        /// This has different meanings depending on the type of command being executed.
        /// </summary>
        [XmlAttribute( "text" )]
        public string Text { get; set; }
    }
}
