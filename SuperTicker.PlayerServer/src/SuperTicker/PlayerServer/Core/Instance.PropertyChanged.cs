using System;
using System.ComponentModel;

namespace SuperTicker.PlayerServer.Core
{
	public partial class Instance
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The handler is read once, so a subscriber removed meanwhile on another thread cannot
		/// leave it null at the invoke.
		/// </summary>
		private void NotifyPropertyChanged(String propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
