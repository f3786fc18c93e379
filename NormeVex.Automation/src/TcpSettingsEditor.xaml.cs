/*
 * Code-behind for a WPF user control that edits TCP settings. It exposes one dependency property
 * holding the TcpSettingsModel for XAML to bind to, and loads no port list.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace NormeVex.Automation {
    /// <summary>
    /// Interaction logic for TcpSettingsEditor.xaml
    /// </summary>
    public partial class TcpSettingsEditor : UserControl {

        /// <summary>
        /// Default metadata leaves the property null until a model is set or bound.
        /// </summary>
        public static readonly DependencyProperty TcpSettingsProperty
            = DependencyProperty.Register("TcpSettings", typeof(TcpSettingsModel), typeof(TcpSettingsEditor), new UIPropertyMetadata());
        public TcpSettingsModel TcpSettings {
            get { return (TcpSettingsModel)GetValue(TcpSettingsProperty); }
            set { SetValue(TcpSettingsProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TcpSettingsEditor() {
            InitializeComponent();
        }
    }
}
