/*
 * Keeps a PasswordBox in step with the password in the settings of an InstanceDataModel data
 * context, since WPF's PasswordBox.Password cannot be data-bound. The box is filled from settings
 * when the data context changes and on focus, and written back on every change and on losing
 * focus.
 */
using System.Windows.Controls;
using SuperTicker.Player.Common.ViewModel;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;

namespace SuperTicker.Player.Common.View
{
	/// <summary>
	/// Interaction logic for DatabaseView.xaml
	/// </summary>
	public partial class DatabaseView :UserControl
	{
		public DatabaseView()
		{
			InitializeComponent();
			// Only at runtime, so the designer keeps its default background.
			if (!DesignerProperties.GetIsInDesignMode(this))
				this.Background = Brushes.Transparent; 
			
			
			this.DataContextChanged += (s, e) => 
			{
				if (DataContext != null)
				{
					if (DataContext is InstanceDataModel tc)
					{
						passwordBox.Password = tc.Settings.Password;
					}
				}
			};
		}

		private void passwordBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var pb = sender as PasswordBox;
			if (DataContext is InstanceDataModel tc)
			{
				tc.Settings.Password = pb.Password;
			}
		}

		private void passwordBox_GotFocus(object sender, RoutedEventArgs e)
		{
			var pb = sender as PasswordBox;
			if (DataContext is InstanceDataModel tc)
			{
				// Reloading on focus shows any password set in settings since the last load.
				pb.Password = tc.Settings.Password;
			}
		}

		private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			var pb = sender as PasswordBox;
			if (DataContext is InstanceDataModel tc)
			{
				// Writing on each keystroke keeps settings current even before focus leaves.
				tc.Settings.Password = pb.Password;
			}
		}
	}
}
