/*
 * Presents an Instance's scheduler state as display strings. The Instance's show name and time
 * changes are relayed as CurrentShow and NextShow notifications. Status is rewritten with the last
 * and next check times when the Instance reports a show-change check, and when the settings'
 * scheduler flag or interval changes.
 */
using System;
using NormeVex.ViewModel;
using SuperTicker.PlayerServer.Core;

namespace SuperTicker.Player.Common.ViewModel
{
    public class InstanceSchedulerModel : ModelBase<Instance>
    {
        public InstanceSchedulerModel(Instance instance, InstanceSettingsModel settings) : base(instance)
        {
            BackingStore.PropertyChanged += (s, e) =>
            {
                // Three underlying properties feed CurrentShow and two feed NextShow, so each
                // change is re-raised under the composed property's name to refresh its bindings.
                if(string.Equals(e.PropertyName, "CurrentShowName") ||
                string.Equals(e.PropertyName, "CurrentShowStartTime") ||
                string.Equals(e.PropertyName, "CurrentShowEndTime"))
                {
                    NotifyPropertyChanged("CurrentShow");
                }
                if(string.Equals(e.PropertyName, "NextShowName") ||
                string.Equals(e.PropertyName, "NextShowStartTime"))
                {
                    NotifyPropertyChanged("NextShow");
                }
            };
            BackingStore.ShowChangeChecked += (s, e) =>
            {
                RefreshStatus();
            };

            Settings = settings;

            Settings.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "SchedulerEnabled" ||
                    e.PropertyName == "SchedulerInterval")
                {
                    // The Instance is signalled before Status is recomputed from the new values.
                    BackingStore.SignalShowChange();
                    RefreshStatus();
                }
            };

            // Gives Status its starting text from the current settings.
            RefreshStatus();
        }
        private void RefreshStatus()
        {
            if (Settings.SchedulerEnabled)
            {
                // Example: with an interval of 30, a check at 2:15:00 PM shows a next check of
                // 2:15:30 PM. Only the next time uses the h:mm:ss tt format; the last-check time
                // uses DateTime's default formatting.
                Status = string.Format("Last check at {0}. Next check at {1}", DateTime.Now, DateTime.Now.AddSeconds(Settings.SchedulerInterval).ToString("h:mm:ss tt"));
            }
            else
            {
                Status = "Scheduler not running.";
            }
        }

        public InstanceSettingsModel Settings { get; private set; }

        public string CurrentShow
        {
            get
            {
                // A show counts as current only when both its name and start time are non-null; a
                // null end time prints as empty text.
                if (BackingStore.CurrentShowName != null && BackingStore.CurrentShowStartTime != null)
                {
                    return string.Format("{0}\nStarted at {1}\nEnds at {2}.", 
                        BackingStore.CurrentShowName, 
                        BackingStore.CurrentShowStartTime, 
                        BackingStore.CurrentShowEndTime);
                }

                return "No show scheduled.";
            }
            // The setter ignores its value and only raises a change notification.
            set { NotifyPropertyChanged("CurrentShow"); }
        }
        public string NextShow
        {
            get
            {
                if (BackingStore.NextShowName != null && BackingStore.NextShowStartTime != null)
                {
                    return string.Format("{0}\nStarts at {1}.",
                        BackingStore.NextShowName,
                        BackingStore.NextShowStartTime);
                }
                else
                {
                    return "No show scheduled in the next 24 hours.";
                }
            }
            set { NotifyPropertyChanged("NextShow"); }
        }

        private string _Status;
        public string Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                NotifyPropertyChanged("Status");
            }
        }
    }
}
