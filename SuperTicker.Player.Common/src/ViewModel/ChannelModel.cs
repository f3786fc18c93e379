/*
 * Bindable channel with a numeric id and a name, filled from arguments or from a dictionary; each
 * setter raises a change notification.
 */
using System;
using System.Collections.Generic;
using NormeVex.ViewModel;

namespace SuperTicker.Player.Common.ViewModel
{
	public class ChannelModel : ModelBase
	{
		#region fields

		long _Id;
		string _Name;

		#endregion

		#region ctor

		public ChannelModel(long id, string name)
		{
			Id = id;
			Name = name;
		}

		/// <summary>
		/// Needs the "id" and "name" keys; a missing key throws, and a name value that is not a
		/// string becomes null.
		/// </summary>
		public ChannelModel(IDictionary<string, object> data)
		{
			Id = Convert.ToInt64(data["id"]);
			Name = data["name"] as string;
		}

		#endregion

		#region autoprops

		public long Id
		{
			get { return _Id; }
			set
			{
				_Id = value;
				NotifyPropertyChanged(nameof(Id));
			}
		}

		public string Name
		{
			get { return _Name; }
			set
			{
				_Name = value;
				NotifyPropertyChanged(nameof(Name));
			}
		}

		#endregion
	}
}
