/*
 * Code-behind for a user control that loads its XAML layout and, when not in the designer,
 * replaces its background with a transparent brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SuperTicker.Player.Common.View
{
	/// <summary>
	/// Interaction logic for LogView.xaml
	/// </summary>
	public partial class LogView : UserControl
	{
		public LogView()
		{
            this.InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                this.Background = System.Windows.Media.Brushes.Transparent;
            }
        }
	}
}
