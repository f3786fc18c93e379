using System;
using System.Linq;
using BLSoft;
using Newtonsoft.Json.Linq;
using NormeVex.Collections;
using NormeVex.ViewModel;
using SuperTicker.PlayerServer.Core;

namespace SuperTicker.Player.Common.ViewModel
{
    /// <summary>
    /// The player's row in the database: the shows it can play, the show assigned to it and the
    /// show chosen to go next.
    /// </summary>
    public class InstancePlayerModel : ModelBase<Instance>
    {
        private ShowModel _NextShow;
        private ShowModel _AssignedShow;

        public InstancePlayerModel(Instance instance, InstanceSettingsModel settings, string projectFormat)
            : base(instance)
        {
            Settings = settings;
            ProjectFormat = projectFormat;
            AvailableShows = new ObservableCollection<ShowModel>();
            RefreshPlayer();
        }

        public InstanceSettingsModel Settings { get; }

        public string ProjectFormat { get; }

        public ObservableCollection<ShowModel> AvailableShows { get; }

        /// <summary>
        /// The player's channel, as the database has it.
        /// </summary>
        public long? ChannelId { get; private set; }

        public ShowModel NextShow
        {
            get { return _NextShow; }
            set
            {
                _NextShow = value;
                NotifyPropertyChanged(nameof(NextShow));
            }
        }

        public ShowModel AssignedShow
        {
            get { return _AssignedShow; }
            set
            {
                _AssignedShow = value;
                NotifyPropertyChanged(nameof(AssignedShow));
            }
        }

        /// <summary>
        /// Reads the player's row (creating it when missing) and the shows.
        /// </summary>
        public void RefreshPlayer()
        {
            try
            {
                long? channelId, showId;
                using (var db = BackingStore.GetDataInstance())
                    if (!BackingStore.ReadPlayerDetails(db, out channelId, out showId))
                        return;
                var shows = JArray.FromObject((object)BackingStore.GetAllShows(null))
                    .Select(s => new ShowModel((long)s["id"], (string)s["name"], (string)s["project"]?["name"], (string)s["rundown"]?["name"]))
                    .ToList();
                InvokeAction(() =>
                {
                    ChannelId = channelId;
                    AvailableShows.Clear();
                    shows.ForEach(AvailableShows.Add);
                    UpdateShow(showId);
                    NextShow = NextShow ?? AssignedShow;
                });
            }
            catch (Exception ex)
            {
                ErrorLog.Log("RefreshPlayer", ex);
            }
        }

        /// <summary>
        /// The show now playing, as the client reports it.
        /// </summary>
        public void UpdateShow(long? showId)
        {
            InvokeAction(() => AssignedShow = AvailableShows.FirstOrDefault(s => s.Id == showId));
        }

        /// <summary>
        /// Writes the assigned show to the player's row.
        /// </summary>
        public void WritePlayerDetails()
        {
            using (var db = BackingStore.GetDataInstance())
                BackingStore.WritePlayerDetails(db, AssignedShow?.Id, ChannelId);
        }
    }
}
