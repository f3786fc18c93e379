// The LiteSwitch "flow control" part of Instance, from another version: it needs the Flow.Lite
// types and nothing calls it, so it stays out of the build (see the README).
using System;
using System.Collections.Generic;
using BLSoft;
using Flow.Lite;
using Flow.Lite.FromSwitcher;
using Flow.Lite.ToPlayer;

namespace SuperTicker.PlayerServer.Core
{
	public partial class Instance
	{
		#region Flow Control Events
		/// <summary>
		/// Returns null. Per the note below, the handler exists so that LiteSwitch can see a
		/// running instance.
		/// </summary>
		public string LiteSwitchTrigger(object sender, LiteSwitchEventArgs e)
		{
			//This is required for LS to recognize that an instance of PS is running
			//otherwise this method is not utilized by PlayerServer.

			return null;
		}

		public PlayerStatus GetPlayerStatus(object sender, PlayerStatusEventArgs e)
		{
			PlayerStatus status = new PlayerStatus()
			{

				CurrentPlayerState = (this.GetCurrentState == null) ? "Unknown." : this.GetCurrentState(),
				PlayerLogs = new List<PlayerLogItem>(),
			};

			return status;
		}

		//hack format: show id, layout id
		public Func<String> GetCurrentState
		{
			get; set;
		}
		public Func<Tuple<uint?, uint?, uint?, bool>> GetCurrentShowLayout
		{
			get; set;
		}
		public Action<uint?, uint?, uint?, bool?> SetCurrentShowLayout
		{
			get; set;
		}
		public Action ClearCurrentOutput
		{
			get; set;
		}

		/// <summary>
		/// Wraps the host's tuple of (show, layout, channel, online) into the item form that
		/// LiteSwitch uses. It returns null when no delegate is set or the delegate returns null.
		/// </summary>
		public HackShowLayoutItem GetShowLayout()
		{
			HackShowLayoutItem layout = null;
			var hackShowLayout = (GetCurrentShowLayout != null) ? GetCurrentShowLayout() : null;
			if (hackShowLayout != null)
			{
				layout = new HackShowLayoutItem(
							hackShowLayout.Item1,
							hackShowLayout.Item2,
							hackShowLayout.Item3,
							hackShowLayout.Item4);
			}

			if (layout != null)
			{
				string str = String.Format("REMOTE: Returning current status: show={0}, layout={1}, channel={2}, online={3}",
										   layout.showID, layout.layoutID, layout.channelID, layout.online);
				ErrorLog.Log(ErrorLogType.Debug, str);
			}

			return layout;
		}

		/// <summary>
		/// Forwards a remote show or layout change to the host delegate, and logs it even when no
		/// delegate is set.
		/// </summary>
		public void SetShowLayout(object sender, HackShowLayoutEventArgs e)
		{
			string str = String.Format("REMOTE: Setting show to: show={0}, layout={1}, channel={2}, online={3}",
			                           e.HackShowLayout.showID, e.HackShowLayout.layoutID, e.HackShowLayout.channelID, e.HackShowLayout.online);
			ErrorLog.Log(ErrorLogType.Debug, str);
			if (SetCurrentShowLayout != null)
			{
				SetCurrentShowLayout(e.HackShowLayout.showID, e.HackShowLayout.layoutID, e.HackShowLayout.channelID, e.HackShowLayout.online);
			}
		}

		#endregion
	}
}
