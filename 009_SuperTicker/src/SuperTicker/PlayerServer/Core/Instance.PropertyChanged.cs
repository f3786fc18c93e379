using System;
using System.ComponentModel;

namespace SuperTicker.PlayerServer.Core
{
	public partial class Instance
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The handler is read once per null check and invoke. A subscriber removed in between on
		/// another thread could still leave the second read null.
		/// </summary>
		private void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
