/*
 * Code-behind for a user control that loads its XAML layout and, outside the designer, sets its
 * background to transparent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SuperTicker.Player.Common.View
{
	/// <summary>
	/// Interaction logic for AutomationView.xaml
	/// </summary>
	public partial class AutomationView : UserControl
	{
		public AutomationView()
		{
			this.InitializeComponent();

			if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
			{
				this.Background = System.Windows.Media.Brushes.Transparent;
			}
		}
	}
}
