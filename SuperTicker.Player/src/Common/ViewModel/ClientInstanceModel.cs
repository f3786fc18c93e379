/*
 * View model for one player instance, owning a GraphicEngine client built from the instance's
 * settings. UI commands and backing-store events both end up as tasks queued with QueueTask that
 * call SetOnline, Clear, ResetRundown or the show methods. Each of those does nothing while no
 * client exists. StartupClient replaces any running client under clientLock and feeds online state
 * and GPI input back. Shutdown and Dispose release the client, and Dispose first detaches the
 * backing-store handlers.
 */
using BLSoft;
using NormeVex;
using NormeVex.ViewModel;
using SuperTicker.Player.ClientApp.Model;
using SuperTicker.PlayerClient;
using SuperTicker.PlayerServer.Core;
using System;
using System.Linq;
using System.Windows.Input;
using SuperTicker.ClientAPI;

namespace SuperTicker.Player.Common.ViewModel
{
    public class ClientInstanceModel : InstanceModel
    {
        private bool _IsOnline = false;
        /// <summary>
        /// Set only from the engine's OnlineStatusChanged event, through InvokeAction.
        /// </summary>
        public bool IsOnline
        {
            get { return _IsOnline; }
            private set
            {
                _IsOnline = value;
                NotifyPropertyChanged("IsOnline");
            }
        }

        /// <summary>
        /// Written by Shutdown with a stop timestamp.
        /// </summary>
        private string _Status;
        public string Status
        {
            get { return _Status; }
            private set
            {
                _Status = value;
                NotifyPropertyChanged("Status");
            }
        }

        public ICommand OnlineCommand { get; set; }
        public ICommand OfflineCommand { get; set; }
        public ICommand ClearCommand { get; set; }
        public ICommand PreloadShowCommand { get; set; }
        public ICommand ApplyShowCommand { get; set; }

        /// <summary>
        /// Settings seen as the SDI subtype, which is the type the constructor takes.
        /// </summary>
        public SuperTicker.Player.ClientApp.ViewModel.SdiInstanceSettingsModel SdiSettings
        {
            get
            {
                return Settings as SuperTicker.Player.ClientApp.ViewModel.SdiInstanceSettingsModel;
            }
        }

        public ClientInstanceModel(SuperTicker.Player.ClientApp.ViewModel.SdiInstanceSettingsModel settings)
            : base(settings, "ST 3.0")
        {
            OnlineCommand = new DelegateCommand(x =>
            {
                QueueTask(() =>
                {
                    SetOnline(true);
                });
            }, false);

            OfflineCommand = new DelegateCommand(x =>
            {
                QueueTask(() =>
                {
                    SetOnline(false);
                });
            }, false);

            ClearCommand = new DelegateCommand(x =>
            {
                QueueTask(Clear);
            }, false);

            PreloadShowCommand = new DelegateCommand(x =>
            {
                QueueTask(() =>
                {
                    PreloadShow(Player.NextShow);
                });
            }, false);

            // Applies the player's NextShow, then records it as the assigned show and writes the
            // player details, in that order within one queued task.
            ApplyShowCommand = new DelegateCommand(x =>
            {
                QueueTask(() =>
                {
                    ApplyShow(Player.NextShow);
                    Player.AssignedShow = Player.NextShow;
                    Player.WritePlayerDetails();
                });
            }, false);

            // Backing-store commands reuse the same operations as the buttons; Dispose detaches
            // these exact handlers.
            BackingStore.OnOnlineCommand += BackingStore_OnOnlineCommand;
            BackingStore.OnOfflineCommand += BackingStore_OnOfflineCommand;
            BackingStore.OnClearCommand += BackingStore_OnClearCommand;
            BackingStore.OnResetCommand += BackingStore_OnResetCommand;
            BackingStore.OnShowChangeCommand += BackingStore_OnShowChangeCommand;
        }

        /// <summary>
        /// Looks up the requested show by name, ignoring case; a match becomes NextShow and goes
        /// through ApplyShowCommand, while no match is only logged as an error.
        /// </summary>
        private void BackingStore_OnShowChangeCommand(object sender, ShowChangeEventArgs e)
        {
            var showModelForEvent = Player.AvailableShows.FirstOrDefault(x => string.Compare(x.Name, e.ShowName, true) == 0);
            if (showModelForEvent != null)
            {
                ErrorLog.Log(ErrorLogType.Info, $"{Settings.Name} : OnShowChange", $"Applying Show '{e.ShowName}'");
                Player.NextShow = showModelForEvent;
                ApplyShowCommand.Execute(null);
            }
            else
            {
                ErrorLog.Log(ErrorLogType.Error, $"{Settings.Name} : OnShowChange", $"Show '{e.ShowName}' was not found in list of available shows");
            }
        }

        private void BackingStore_OnResetCommand(object sender, EventArgs e)
        {
            QueueTask(ResetRundown);
        }

        private void BackingStore_OnClearCommand(object sender, EventArgs e)
        {
            QueueTask(Clear);
        }

        private void BackingStore_OnOfflineCommand(object sender, EventArgs e)
        {
            QueueTask(() =>
            {
                SetOnline(false);
            });
        }

        private void BackingStore_OnOnlineCommand(object sender, EventArgs e)
        {
            QueueTask(() =>
            {
                SetOnline(true);
            });
        }

        public override void Dispose()
        {
            // Handlers are detached before the client is disposed, so backing-store events no
            // longer call into this instance once disposal starts.
            BackingStore.OnOnlineCommand -= BackingStore_OnOnlineCommand;
            BackingStore.OnOfflineCommand -= BackingStore_OnOfflineCommand;
            BackingStore.OnClearCommand -= BackingStore_OnClearCommand;
            BackingStore.OnResetCommand -= BackingStore_OnResetCommand;
            BackingStore.OnShowChangeCommand -= BackingStore_OnShowChangeCommand;

            if (clientImpl != null)
            {
                clientImpl.Dispose();
                clientImpl = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Holds clientLock for the whole replacement: Shutdown disposes any existing client (the
        /// lock is re-entrant), then a new engine is created, hooked up and started. Returns true
        /// on every path.
        /// </summary>
        public bool StartupClient(int instanceIndex)
        {
            lock (clientLock)
            {
                Shutdown();

                // The engine gets a settings factory rather than a snapshot; each call copies the
                // current SdiBackingStore, and a blank CustomDataHost becomes localhost with the
                // server's port and endpoint, e.g. server port 8080 gives localhost:8080.
                clientImpl = new GraphicEngine(() =>
                {
                    var graphicSettings = new SuperTicker.Player.ClientApp.Model.SdiInstanceSettings(SdiSettings.SdiBackingStore);
                    if (string.IsNullOrWhiteSpace(graphicSettings.CustomDataHost))
                    {
                        graphicSettings.CustomDataHost = "localhost";
                        graphicSettings.CustomDataPort = graphicSettings.ServerSettings.Port;
                        graphicSettings.CustomDataEndpoint = graphicSettings.ServerSettings.Endpoint;
                    }

                    return graphicSettings;
                }, instanceIndex);

                clientImpl.OnlineStatusChanged += (s, e) =>
                {
                    // A show change reported by the engine updates the player's show by id before
                    // the online flag is set on the UI side.
                    if (e.ShowChanged)
                    {
                        Player.UpdateShow(e.ShowId);
                    }

                    InvokeAction(() => { IsOnline = e.NewState; });
                };

                clientImpl.OnGpi += ClientImpl_OnGpi;

                clientImpl.Start();
            }

            return true;
        }

        /// <summary>
        /// GPI input from the engine is passed to the backing store with its board, index and
        /// state.
        /// </summary>
        private void ClientImpl_OnGpi(object sender, GPIEventArgs e)
        {
            BackingStore.ProcessGPI(e.Board, e.Index, e.State);
        }

        /// <summary>
        /// Writes a Status only when there was a client to stop.
        /// </summary>
        public void Shutdown()
        {
            lock (clientLock)
            {
                if (clientImpl != null)
                {
                    clientImpl.Dispose();
                    clientImpl = null;

                    Status = $"Client stopped @ {DateTime.Now}.";
                }
            }
        }
        /// <summary>
        /// Guards creation and disposal of clientImpl; the operation methods below read clientImpl
        /// without taking it.
        /// </summary>
        private object clientLock = new object();
        private GraphicEngine clientImpl = null;

        /// <summary>
        /// Like Clear, ResetRundown and the show methods, this does nothing until a client has been
        /// started.
        /// </summary>
        public void SetOnline(bool state)
        {
            if (clientImpl != null)
            {
                if (state)
                {
                    clientImpl.SetOnline(true);
                }
                else
                {
                    clientImpl.SetOffline(true);
                }
            }
        }

        public void Clear()
        {
            if (clientImpl != null)
            {
                clientImpl.Clear(true);
            }
        }

        public void ResetRundown()
        {
            if (clientImpl != null)
            {
                clientImpl.ResetRundown();
            }
        }

        public void PreloadShow(ShowModel show)
        {
            if (clientImpl != null)
            {
                clientImpl.PreloadShow(show.Id);
            }
        }

        public void ApplyShow(ShowModel show)
        {
            if (clientImpl != null)
            {
                clientImpl.ApplyShow(show.Id);
            }
        }
    }
}
