/*
 * Code-behind for a WPF user control that edits serial settings. It exposes two dependency
 * properties for XAML to bind: the port names to choose from and the settings model being edited.
 * The port list is filled once in the constructor from the names present at that moment, so ports
 * that appear later are not listed until SerialPorts is set again.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace NormeVex.Automation
{
    /// <summary>
    /// Interaction logic for SerialPortSettingsEditor.xaml
    /// </summary>
    public partial class SerialPortSettingsEditor : UserControl {

        /// <summary>
        /// Typed as IEnumerable so any list of names can be supplied; the default metadata leaves
        /// it null until set.
        /// </summary>
        public static readonly DependencyProperty SerialPortsProperty
            = DependencyProperty.Register( "SerialPorts", typeof( IEnumerable ), typeof( SerialPortSettingsEditor ), new UIPropertyMetadata() );
        public IEnumerable SerialPorts {
            get { return (IEnumerable)GetValue( SerialPortsProperty ); }
            set { SetValue( SerialPortsProperty, value ); }
        }

        public static readonly DependencyProperty SerialSettingsProperty
            = DependencyProperty.Register( "SerialSettings", typeof( SerialPortSettingsModel ), typeof( SerialPortSettingsEditor ), new UIPropertyMetadata() );
        public SerialPortSettingsModel SerialSettings {
            get { return (SerialPortSettingsModel)GetValue( SerialSettingsProperty ); }
            set { SetValue( SerialSettingsProperty, value ); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialPortSettingsEditor()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the control starts with the port names found at
            // construction.
            SerialPorts = SerialPortMonitor.GetAvailablePorts();
        }
    }
}
