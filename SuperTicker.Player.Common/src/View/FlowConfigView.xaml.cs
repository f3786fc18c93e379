/*
 * Loads the control's XAML layout, makes its background transparent at run time, and keeps the
 * PasswordBox named passwordBox in step with Settings.Password of an InstanceDataModel data
 * context. The box is filled from the model when the data context changes or the box gets focus.
 * The model is written from the box on each password change and again on losing focus.
 */
using System.Windows;
using System.Windows.Controls;
using SuperTicker.Player.Common.ViewModel;

namespace SuperTicker.Player.Common.View
{
	/// <summary>
	/// Interaction logic for FlowConfigView.xaml
	/// </summary>
	public partial class FlowConfigView : UserControl
	{
		public FlowConfigView()
		{
			this.InitializeComponent();

			if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
			{
				this.Background = System.Windows.Media.Brushes.Transparent;
			}

			// A null data context, or one that is not an InstanceDataModel, leaves the box as it
			// is.
			this.DataContextChanged += (s, e) =>
			{
				if (this.DataContext == null)
				{
					return;
				}

				var model = this.DataContext as InstanceDataModel;
				if (model != null)
				{
					passwordBox.Password = model.Settings.Password;
				}
			};
		}

		private void passwordBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var box = sender as PasswordBox;
			var model = this.DataContext as InstanceDataModel;
			if (model != null)
			{
				model.Settings.Password = box.Password;
			}
		}

		private void passwordBox_GotFocus(object sender, RoutedEventArgs e)
		{
			var box = sender as PasswordBox;
			var model = this.DataContext as InstanceDataModel;
			if (model != null)
			{
				// Reloading on focus replaces the box's contents with whatever the model holds at
				// that moment.
				box.Password = model.Settings.Password;
			}
		}

		private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			var box = sender as PasswordBox;
			var model = this.DataContext as InstanceDataModel;
			if (model != null)
			{
				model.Settings.Password = box.Password;
			}
		}
	}
}
