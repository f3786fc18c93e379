/*
 * Bindable description of a show and the project and rundown it belongs to, filled from arguments
 * or from a dictionary; each setter raises a change notification.
 */
using System;
using System.Collections.Generic;
using NormeVex.ViewModel;

namespace SuperTicker.Player.Common.ViewModel
{
	public class ShowModel : ModelBase
	{
		#region fields

		long _Id;
		string _Name;
		string _Project;
		string _Rundown;

		#endregion

		#region ctor

		public ShowModel(long id, string name, string projectName, string rundownName)
		{
			Id = id;
			Name = name;
			Project = projectName;
			Rundown = rundownName;
		}

		/// <summary>
		/// The dictionary keys differ from the property names: showId, showName, projectName and
		/// rundownName. A missing key throws, and any text value that is not a string becomes null.
		/// </summary>
		public ShowModel(IDictionary<string, object> data)
		{
			Id = Convert.ToInt64(data["showId"]);
			Name = data["showName"] as string;
			Project = data["projectName"] as string;
			Rundown = data["rundownName"] as string;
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

		public string Project
		{
			get { return _Project; }
			set
			{
				_Project = value;
				NotifyPropertyChanged(nameof(Project));
			}
		}

		public string Rundown
		{
			get { return _Rundown; }
			set
			{
				_Rundown = value;
				NotifyPropertyChanged(nameof(Rundown));
			}
		}

		#endregion
	}
}
