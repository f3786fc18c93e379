/*
 * Code-behind for the server view: loads its XAML and, outside the designer, makes its background
 * transparent.
 */
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;


namespace SuperTicker.Player.ClientApp.View
{
    /// <summary>
    /// Interaction logic for ServerView.xaml
    /// </summary>
    public partial class ServerView
    {
        public ServerView()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Background = Brushes.Transparent;
            }
        }
    }
}
