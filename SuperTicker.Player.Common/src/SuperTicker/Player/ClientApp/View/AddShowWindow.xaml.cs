/*
 * Code-behind for a WPF window whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SuperTicker.Player.ClientApp.View
{
    /// <summary>
    /// Interaction logic for AddShowWindow.xaml
    /// </summary>
    public partial class AddShowWindow : Window
    {
        public AddShowWindow()
        {
            InitializeComponent();
        }
    }
}
