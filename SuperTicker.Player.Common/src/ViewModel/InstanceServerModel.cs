/*
 * Starts and stops a server instance from the UI and reports its state. The start and stop
 * commands queue StartServer or StopServer. Those methods call the wrapped instance, then update
 * IsRunning, IsBusy and Status through InvokeAction.
 */
using System;
using System.Windows.Input;
using NormeVex;
using NormeVex.ViewModel;
using SuperTicker.PlayerServer.Core;

namespace SuperTicker.Player.Common.ViewModel
{
	public class InstanceServerModel : ModelBase<Instance>
    {
        #region Fields

        private bool _IsRunning;
        private bool _IsBusy;
        private string _Status;

        #endregion

        #region constructor

        public InstanceServerModel(Instance instance, InstanceSettingsModel settings)
            : base(instance)
        {
            Settings = settings;

            // StartServer's true/false result is dropped here; callers see the outcome only
            // through IsRunning and Status.
            StartCommand = new DelegateCommand(x =>
            {
                ModelBase.QueueTask(() =>
                {
                    StartServer();
                });
            }, false);

            StopCommand = new DelegateCommand(x =>
            {
                ModelBase.QueueTask(StopServer);
            }, false);

            Status = "Not started.";
        }

        #endregion

		#region properties

		public InstanceSettingsModel Settings { get; }

		#endregion

		#region methods

		public bool StartServer()
		{
            // Without a player name nothing is attempted: the method returns false and leaves
            // Status and IsBusy unchanged.
            if(string.IsNullOrEmpty(Settings.PlayerName))
            {
                return false;
            }

            try
            {
                // IsBusy is set before starting and cleared in the finally block, so it returns to
                // false even if Start throws; the exception still propagates.
                InvokeAction(() => IsBusy = true);

                if(BackingStore.Start())
				{
					InvokeAction(() =>
                    {
						IsRunning = true;
                        Status = Settings.SecurePort > 0 ? $"Server running at http://localhost:{Settings.ServerPort}{(Settings.Endpoint == null ? "" : "/" + Settings.Endpoint)} and https://localhost:{Settings.SecurePort}{(Settings.Endpoint == null ? "" : "/" + Settings.Endpoint)}" : $"Server running at http://localhost:{Settings.ServerPort}{(Settings.Endpoint == null ? "" : "/" + Settings.Endpoint)}";
					});
				}
				else
				{
					InvokeAction(() =>
                    {
                        IsRunning = false;
                        Status = $"Server could not be started.";
					});
				}
            }
            finally
            {
                InvokeAction(() => IsBusy = false);
            }

            return IsRunning;
		}

		public void StopServer()
		{
			// The instance is stopped first; the flag and a status stamped with local time follow.
			BackingStore.Stop();
            InvokeAction(() =>
            {
                IsRunning = false;
                Status = $"Server stopped @ {DateTime.Now}.";
            });
		}

        #endregion

        #region autoprops

        public bool IsRunning
        {
            get { return _IsRunning; }
            set
            {
                _IsRunning = value;
                NotifyPropertyChanged(nameof(IsRunning));
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                NotifyPropertyChanged(nameof(IsBusy));
            }
        }

        public string Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        public ICommand StartCommand { get; set; }
        public ICommand StopCommand { get; set; }

        #endregion
    }
}
