/*
 * Keeps this instance's row in the player table in step with its settings, and reads back the
 * channel and show stored there. Every method here that takes a DataInstance returns early when it
 * is null, and each finds its row by Settings.PlayerSettings.Name. WritePlayerDetails and
 * UpdateChannel call CreatePlayer first, because an UPDATE that matches no row changes nothing.
 * The product code is written as the format column, and StopFlowControl closes the flow-control
 * host.
 */
using Chameleon.API;
using NormeVex;
using NormeVex.Automation;
using NormeVex.SqlDataTools;
using BLSoft;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

namespace SuperTicker.PlayerServer.Core
{
	public partial class Instance : IDisposable
	{
		#region Product Code
		/// <summary>
		/// Written as the format column by CreatePlayer and UpdatePlayerDetails, and left out of
		/// both statements when the player table has no format column.
		/// </summary>
		public string ProductCode
		{
			get;
			set;
		}
		#endregion

		#region WebModule
		public WebModule WebModule
		{
			get;
			private set;
		}
		#endregion  // END WebModule Region

		#region Builder
		/// <summary>
		/// Get-only, so it can only be assigned in a constructor or an initializer.
		/// </summary>
		public DataBuilder Builder
		{
			get;
		}
		#endregion  // END Builder Region

		#region Database
		/// <summary>
		/// Read 0-1 rows from the database about the player.
		/// </summary>
		/// <returns>true if successful, false if failure</returns>
		public bool ReadPlayerDetails(DataInstance db, out long? channelId, out long? showId)
		{
			if (db == null)
			{
				ErrorLog.Log(ErrorLogType.Error, "Could not add player to invalid database!");
				channelId = null;
				showId = null;
				return false;
			}

			// The null check runs before the lock, so only the read-or-create sequence below is
			// serialized between callers that take readLock.
			lock (readLock)
			{
				dynamic player = db.QuerySingle("SELECT channelID as channelId, current_theme as showId FROM player WHERE player_name=@playerName LIMIT 1", "@playerName", Settings.PlayerSettings.Name, 0);
				// No row for this player name yet: create one and query again. A second miss means
				// the insert did not produce a row.
				if (player == null)
				{
					CreatePlayer(db);
					player = db.QuerySingle("SELECT channelID as channelId, current_theme as showId FROM player WHERE player_name=@playerName LIMIT 1", "@playerName", Settings.PlayerSettings.Name, 0);

					if (player == null)
					{
						ErrorLog.Log(ErrorLogType.Error, "Could not add player to database!");
						channelId = null;
						showId = null;
						return false;
					}
				}

				// Values are read by their column aliases from the row that QuerySingle returned,
				// treated here as a string-keyed dictionary.
				IDictionary<string, object> dict = player as IDictionary<string, object>;

				// A player with no channel or show reports null.
				channelId = dict["channelId"] == null ? (long?)null : Convert.ToInt32(dict["channelId"]);
				showId = dict["showId"] == null ? (long?)null : Convert.ToInt32(dict["showId"]);
				return true;
			}
		}

		/// <summary>
		/// Write (update) the player's details in the database.
		/// </summary>
		public void WritePlayerDetails(DataInstance db, long? showId, long? channelId)
		{
			if (db == null)
			{
				return;
			}

			CreatePlayer(db);

			// The parameters come as showId then channelId, the reverse of the out parameters of
			// ReadPlayerDetails. A null or negative channelId is stored as NULL, so -1 clears the
			// channel. showId is written as given, null included.
			db.Execute("UPDATE player SET channelID=@newChannelId, current_theme=@newShowId WHERE player_name=@playerName", new[] {
				new Tuple<string, object>("@newChannelId", (channelId == null || channelId < 0) ? null : channelId),
				new Tuple<string, object>("@newShowId", showId),
				new Tuple<string, object>("@playerName", Settings.PlayerSettings.Name) });
		}

		/// <summary>
		/// Update the channelID in the player's database.
		/// </summary>
		public void UpdateChannel(DataInstance db, long? channelId)
		{
			if (db == null)
			{
				return;
			}

			CreatePlayer(db);

			// Same channel rule as WritePlayerDetails: a null or negative value becomes NULL. The
			// show column is left untouched.
			db.Execute("UPDATE player SET channelID=@newChannelId WHERE player_name=@playerName", new[] {
				new Tuple<string, object>("@newChannelId", (channelId == null || channelId < 0) ? null : channelId),
				new Tuple<string, object>("@playerName", Settings.PlayerSettings.Name) });
		}

		/// <summary>
		/// Add or update the player. Assume the player and channels do not exist, so this method is essentially a reset.
		/// </summary>
		private void UpdatePlayerDetails(DataInstance db)
		{
			if (db == null)
			{
				return;
			}

			// Refreshes the runtime fields of an existing row, with status "Started." and a new
			// heartbeat. It never inserts, so a missing row stays missing.
			string playerString = "UPDATE player SET " +
				"machine_name=@machine, " +
				"status=@playerStatus, " +
				"heartbeat=now(), " +
				"ip=@ip, " +
				"remote_port=@remotePort, " +
				"version=@playerVersion, " +
				"`format`=@format " + //if Format is a column in player table
				"WHERE player_name=@playerName";

			// Schemas without a format column get the same statement minus that column. @format is
			// still passed below, but this statement does not reference it.
			if (!db.FieldExists("player", "format"))
			{
				playerString = "UPDATE player SET " +
				"machine_name=@machine, " +
				"status=@playerStatus, " +
				"heartbeat=now(), " +
				"ip=@ip, " +
				"remote_port=@remotePort, " +
				"version=@playerVersion " +
				"WHERE player_name=@playerName";
			}

			// remote_port is always written as NULL.
			db.Execute(playerString, new[] {
				new Tuple<string, object>("@machine", Environment.MachineName),
				new Tuple<string, object>("@playerName", Settings.PlayerSettings.Name),
				new Tuple<string, object>("@playerStatus", "Started."),
				new Tuple<string, object>("@ip", Utilities.GetMyIPaddress()),
				new Tuple<string, object>("@remotePort", null),
				new Tuple<string, object>("@playerVersion", Utilities.ProductVersion),
				new Tuple<string, object>("@format", ProductCode) });
		}

		/// <summary>
		/// Add the player to the database once.
		/// </summary>
		public void CreatePlayer()
		{
			// Opens its own DataInstance and disposes of it once the insert is done. If
			// GetDataInstance returns null, the overload returns at once.
			using (DataInstance db = GetDataInstance())
			{
				CreatePlayer(db);
			}
		}

		/// <summary>
		/// Add the player to the database once.
		/// </summary>
		public void CreatePlayer(DataInstance db)
		{
			if (db == null)
			{
				return;
			}

			// A new row gets remote control on and no show, channel or layout. On a duplicate key,
			// only the machine, status, heartbeat, ip, port, version and format are refreshed. An
			// existing row therefore keeps its current_theme, channelID, current_layout and
			// remote_control, so the writers can call this before every update without losing
			// stored values.
			string playerString = "INSERT INTO player (`machine_name`, `player_name`, `remote_control`, `current_theme`, `status`, `heartbeat`, `ip`, `remote_port`, `version`, `channelID`, `current_layout`, `format`)" +
				@"
	                        VALUES (@machine, @playerName, 1, NULL, @playerStatus, now(), @ip, @remotePort, @playerVersion, NULL, NULL, @format)
                            ON DUPLICATE KEY UPDATE machine_name=@machine, status=@playerStatus, heartbeat=now(), ip=@ip, remote_port=@remotePort, version=@playerVersion, format=@format";

			// Same statement without the format column, for schemas that lack it.
			if (!db.FieldExists("player", "format"))
			{
				playerString = "INSERT INTO player (`machine_name`, `player_name`, `remote_control`, `current_theme`, `status`, `heartbeat`, `ip`, `remote_port`, `version`, `channelID`, `current_layout`)" +
					@"
	                        VALUES (@machine, @playerName, 1, NULL, @playerStatus, now(), @ip, @remotePort, @playerVersion, NULL, NULL)
                            ON DUPLICATE KEY UPDATE machine_name=@machine, status=@playerStatus, heartbeat=now(), ip=@ip, remote_port=@remotePort, version=@playerVersion";
			}

			db.Execute(playerString, new[] {
				new Tuple<string, object>("@machine", Environment.MachineName),
				new Tuple<string, object>("@playerName", Settings.PlayerSettings.Name),
				new Tuple<string, object>("@playerStatus", "Created."),
				new Tuple<string, object>("@ip", Utilities.GetMyIPaddress()),
				new Tuple<string, object>("@remotePort", null),
				new Tuple<string, object>("@playerVersion", Utilities.ProductVersion),
				new Tuple<string, object>("@format", ProductCode) });
		}
		#endregion  // END Database Region

		#region Flow Control
		/// <summary>
		/// Has no body, so only StopFlowControl acts on lsHost.
		/// </summary>
		public void StartFlowControl()
		{
		}

		public void StopFlowControl()
		{
			// A second call, or one made before any host was set, returns at once.
			if (lsHost == null)
			{
				return;
			}
			else
			{
				lsHost.Close();
				lsHost = null;
			}
		}
		#endregion
	}
}
