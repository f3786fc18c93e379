/*
 * Hosts a graphics player. It loads render engine plugins found beside the running assembly and
 * drives the first one that initializes through a PlayerControl. It keeps that player's show in
 * step with a custom data service over HTTP. Start composes the plugins, picks the engine, can put
 * it on air, and launches a background thread that keeps querying for show changes. Stop signals
 * that thread, waits for it and disposes the player. ApplyShow, LoadShow and PreloadShow fetch a
 * show by id on the caller's thread, and only ApplyShow shares a lock with the polling thread.
 */
namespace SuperTicker.PlayerClient
{
    using SuperTicker.ClientAPI;
    using SuperTicker.RossClient;
    using NormeVex;
    using BLSoft;
    using System;
    using System.Threading;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.AccessControl;
    using System.ServiceModel;

    public class GraphicEngine : IDisposable
    {
        /// <summary>
        /// Base name of the named pipe; the constructor appends the instance index, so engines with
        /// different indexes get different addresses.
        /// </summary>
        public const string DefaultPipe = "ST3GraphicComms";

        CompositionContainer _container;

#pragma warning disable 649
        /// <summary>
        /// Filled through reflection by ComposeParts in Start, which is why the never-assigned
        /// warning is turned off; Start sets it back to null once the engines have been tried.
        /// </summary>
        [ImportMany]
        IEnumerable<Lazy<IEngine>> engines;
#pragma warning restore 649

        PlayerControl playerImpl;
        /// <summary>
        /// Called afresh at each use, so every query and player call picks up the settings current
        /// at that moment.
        /// </summary>
        Func<IGraphicSettings> ReadSettings;
        Thread taskThread;
        ServiceHost serviceHost;
        CancellationTokenSource cancelToken;
        /// <summary>
        /// Set by Stop to end the polling loop and reset by Start before a new thread begins;
        /// CheckShow also tests it after each query.
        /// </summary>
        ManualResetEvent abortEvent = new ManualResetEvent(false);

        private SuperTicker.ClientAPI.IDataAccess DataAccess { get; set; }

        public GraphicEngine(Func<IGraphicSettings> readSettings, int instanceIndex)
        {
            this.ReadSettings = readSettings;

            // This one DataAccess is handed to each plugin engine's Initialize and to the
            // PlayerControl in Start.
            this.DataAccess = new DataAccess(readSettings);

            // Get our plugin directory
            string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Every assembly in that directory is scanned for exported parts, but nothing is
            // composed until Start calls ComposeParts.
            AggregateCatalog catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new DirectoryCatalog(pluginDir));
            _container = new CompositionContainer(catalog);

            // Start out core API
            serviceHost = new ServiceHost(this, new Uri(String.Format("net.pipe://localhost/{0}_{1}", DefaultPipe, instanceIndex)));

            RaiseStatusChange("Graphic Engine started.", "No details.");
        }

        /// <summary>
        /// Takes the player off air synchronously before Stop tears it down, then closes the pipe
        /// host.
        /// </summary>
        public void Dispose()
        {
            SetOffline(false);
            this.Stop();

            if (serviceHost != null)
            {
                serviceHost.Close();
                serviceHost = null;
            }
        }

        /// <summary>
        /// Gate for the polling thread: Start sets it true, and ApplyShow clears it for the length
        /// of its call and sets it true again in finally, even when the call fails.
        /// </summary>
        private bool CheckShows { get; set; }

        private object checkShowsLock = new object();

        private void CheckShow(WaitHandle abortEvent, bool wait)
        {
            ErrorLog.Log(ErrorLogType.Debug, "GraphicEngine.CheckShow");
            // Shares this engine's lock with its ApplyShow, so a polled show and an applied show are
            // never set on the player at the same time; other engines do not wait on it.
            lock (checkShowsLock)
            {
                if (this.CheckShows && playerImpl != null)
                {
                    IGraphicSettings settings = ReadSettings();

                    string endpoint = String.Format("http://{0}:{1}/{2}/api/default", settings.CustomDataHost, settings.CustomDataPort, settings.CustomDataEndpoint);
                    if (wait)
                    {
                        endpoint = String.Format("http://{0}:{1}/{2}/api/showchange", settings.CustomDataHost, settings.CustomDataPort, settings.CustomDataEndpoint);
                    }

                    dynamic show = DataAccess.Query(endpoint);
                    // Checked without waiting once the query returns, so a Stop that arrived
                    // during the query keeps the fetched show off the player.
                    if (!abortEvent.WaitOne(0))
                    {
                        string projectPath = ReadSettings().DefaultProjectFolder;

                        if (playerImpl.SetShow(show, projectPath, ReadSettings().DeviceIndex, ReadSettings().LayerOffset))
                        {
                            // Only this path raises the event with a show id, which marks it as a
                            // show change for listeners.
                            this.RaiseOnlineStatusChange(playerImpl.IsOnline, playerImpl.CurrentShow.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passed straight to the player; does nothing before Start has found an engine or after
        /// Stop.
        /// </summary>
        public void ResetRundown()
        {
            ErrorLog.Log(ErrorLogType.Debug, "GraphicEngine.ResetRundown");

            if (playerImpl != null)
            {
                playerImpl.ResetRundown();
            }
        }

        public void ApplyShow(long showId)
        {
            lock (checkShowsLock)
            {

                try
                {
                    CheckShows = false;

                    ErrorLog.Log(ErrorLogType.Debug, "GraphicEngine.ApplyShow");

                    if (playerImpl != null)
                    {
                        var settings = ReadSettings();

                        string endpointPath = string.IsNullOrEmpty(settings.CustomDataEndpoint) ? string.Empty : "/" + settings.CustomDataEndpoint;
                        string endpoint = string.Format("http://{0}:{1}{2}/api/show?id={3}", settings.CustomDataHost, settings.CustomDataPort, endpointPath, showId);

                        var show = this.DataAccess.Query(endpoint);
                        string projectPath = ReadSettings().DefaultProjectFolder;

                        playerImpl.SetShow(show, projectPath, ReadSettings().DeviceIndex, ReadSettings().LayerOffset);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log("ApplyShow", ex);
                }
                finally
                {
                    this.CheckShows = true;
                }
            }
        }

        /// <summary>
        /// Builds the same URL as ApplyShow, but takes no lock, lets exceptions reach the caller,
        /// and hands the player no device index or layer offset.
        /// </summary>
        public void PreloadShow(long showId)
        {
            ErrorLog.Log(ErrorLogType.Debug, "GraphicEngine.PreloadShow");

            if (playerImpl != null)
            {
                var settings = ReadSettings();

                string endpointPath = string.IsNullOrEmpty(settings.CustomDataEndpoint) ? string.Empty : "/" + settings.CustomDataEndpoint;
                string endpoint = string.Format("http://{0}:{1}{2}/api/show?id={3}", settings.CustomDataHost, settings.CustomDataPort, endpointPath, showId);

                var show = this.DataAccess.Query(endpoint);
                string projectPath = ReadSettings().DefaultProjectFolder;

                playerImpl.PreloadShow(show, projectPath);
            }
        }

        /// <summary>
        /// Works like ApplyShow without the lock or error handling, returning the player's Show, or
        /// null when there is no player.
        /// </summary>
        public Show LoadShow(long showId)
        {
            ErrorLog.Log(ErrorLogType.Debug, "GraphicEngine.LoadShow");
            if (playerImpl != null)
            {
                var settings = ReadSettings();

                string endpointPath = string.IsNullOrEmpty(settings.CustomDataEndpoint) ? string.Empty : "/" + settings.CustomDataEndpoint;
                string endpoint = string.Format("http://{0}:{1}{2}/api/show?id={3}", settings.CustomDataHost, settings.CustomDataPort, endpointPath, showId);

                var show = this.DataAccess.Query(endpoint);
                string projectPath = ReadSettings().DefaultProjectFolder;

                return playerImpl.SetShow(show, projectPath, ReadSettings().DeviceIndex, ReadSettings().LayerOffset);
            }
            return null;
        }

        /// <summary>
        /// False whenever no player exists.
        /// </summary>
        public bool IsOnline
        {
            get { return playerImpl != null ? playerImpl.IsOnline : false; }
        }

        /// <summary>
        /// Runs after construction and may run again after Stop. The first engine whose Initialize
        /// returns true becomes the player, and later engines are not tried. A CompositionException
        /// is only written to the console, and Start goes on regardless.
        /// </summary>
        public void Start()
        {
            ErrorLog.Log(ErrorLogType.Debug, "GraphicEngine.Start");
            cancelToken = new CancellationTokenSource();

            // Init our composition container to load plugins
            try
            {
                _container.ComposeParts(this);
            }
            catch (CompositionException ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // Start our render engine
            ErrorLog.Log(ErrorLogType.Debug, "GraphicEngine.Start - ReadSettings");
            IGraphicSettings settings = ReadSettings();

            ErrorLog.Log(ErrorLogType.Debug, "GraphicEngine.Start - loading render engines ...");
            // If no engine initializes, playerImpl stays null, and each player call in this class
            // then does nothing.
            if (this.engines != null)
            {
                foreach (var engine in this.engines)
                {
                    bool engineStarted = engine.Value.Initialize(this.DataAccess);
                    if (engineStarted)
                    {
                        ErrorLog.Log(ErrorLogType.Info, $"Found engine: {engine.Value.Name}");
                        playerImpl = new PlayerControl(this.DataAccess, engine.Value);
                        // A start after a stop finds the handler still on the shared engine.
                        engine.Value.OnGpi -= Engine_OnGpi;
                        engine.Value.OnGpi += Engine_OnGpi;
                        break;
                    }
                    else
                    {
                        ErrorLog.Log(ErrorLogType.Warning, $"Engine could not be started: {engine.Value.Name}");
                    }
                }

                // done with the engines, release them
                this.engines = null;
            }
            else
            {
                ErrorLog.Log(ErrorLogType.Warning, "Rendering engines not found!");
            }

            // AlwaysOnline puts the player on air right away, asynchronously by SetOnline's
            // default.
            if (settings.AlwaysOnline)
            {
                this.SetOnline();
            }

            // A thread that already exists is left running. Otherwise the abort signal is cleared
            // and the gate opened before the new thread starts, because the loop exits at once
            // while the signal is set.
            if (taskThread == null)
            {
                abortEvent.Reset();
                CheckShows = true;
                taskThread = new Thread(new ThreadStart(taskThread_Handler));
                taskThread.SetApartmentState(ApartmentState.STA);
                taskThread.IsBackground = true;
                taskThread.Start();
            }
        }

        public event EventHandler<GPIEventArgs> OnGpi;

        /// <summary>
        /// Re-raises the engine's GPI event with this GraphicEngine as sender.
        /// </summary>
        private void Engine_OnGpi(object sender, GPIEventArgs e)
        {
            OnGpi?.Invoke(this, e);
        }

        /// <summary>
        /// Each step checks for null first, so Stop can run twice, as happens when Dispose follows
        /// an explicit Stop.
        /// </summary>
        public void Stop()
        {
            if (cancelToken != null)
            {
                cancelToken.Cancel();
                cancelToken.Dispose();
                cancelToken = null;
            }

            RaiseStatusChange("Graphic Engine stopped.", "No details.");

            // Signalled before Join so the polling loop exits; Join still waits for an in-flight
            // query to return, and the player is disposed only once the thread is done with it.
            abortEvent.Set();
            this.SetOffline(false);
            if (taskThread != null)
            {
                taskThread.Join();
                taskThread = null;
            }

            if (playerImpl != null)
            {
                playerImpl.Dispose();
                playerImpl = null;
            }
        }

        /// <summary>
        /// async is passed to the player as is; with no player nothing happens and no event fires.
        /// </summary>
        public void SetOnline(bool async = true)
        {
            try
            {
                if (playerImpl != null)
                {
                    // Listeners hear the on-air change after the player call, so not when it
                    // throws; the exception is logged.
                    using (FunctionTimer func = new FunctionTimer("SetOnline"))
                        playerImpl.SetOnline(ReadSettings().DeviceIndex, async);
                    RaiseOnlineStatusChange(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log("SetOnline", ex);
            }
        }

        /// <summary>
        /// Unlike SetOnline, the offline event fires before the player call, so listeners hear it
        /// even if that call throws; any exception is dropped without logging.
        /// </summary>
        public void SetOffline(bool async = true)
        {
            try
            {
                if (playerImpl != null)
                {
                    using (FunctionTimer func = new FunctionTimer("SetOffline"))
                    {
                        RaiseOnlineStatusChange(false);
                        playerImpl.SetOffline(async);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports offline the same way as SetOffline, then asks the player to clear.
        /// </summary>
        public void Clear(bool async = true)
        {
            try
            {
                if (playerImpl != null)
                {
                    using (FunctionTimer func = new FunctionTimer("Clear"))
                    {
                        RaiseOnlineStatusChange(false);
                        playerImpl.Clear(async);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the STA background thread until abortEvent is set. Exceptions from a step are
        /// swallowed so polling goes on, and there is no pause between steps, so each query's
        /// duration sets the pace.
        /// </summary>
        void taskThread_Handler()
        {

            bool wait = false;
            while (!abortEvent.WaitOne(0))
            {
                try
                {
                    CheckShow(abortEvent, wait);
                }
                catch (Exception)
                {
                }
                // Every pass after the first uses the showchange endpoint.
                wait = true;
            }
        }

        /// <summary>
        /// Returns true whatever settings are passed.
        /// </summary>
        private Boolean UpdateSettings(IGraphicSettings settings)
        {
            return true;
        }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<OnlineStatusChangedEventArgs> OnlineStatusChanged;

        private void RaiseStatusChange(string status, string details)
        {
            StatusChanged?.Invoke(this, new StatusChangedEventArgs(status, details));
        }

        /// <summary>
        /// Event without a show id, so ShowChanged is false.
        /// </summary>
        private void RaiseOnlineStatusChange(bool newStatus)
        {
            OnlineStatusChanged?.Invoke(this, new OnlineStatusChangedEventArgs(newStatus));
        }

        /// <summary>
        /// Event with ShowChanged true and the given show id.
        /// </summary>
        private void RaiseOnlineStatusChange(bool newStatus, long? showId)
        {
            OnlineStatusChanged?.Invoke(this, new OnlineStatusChangedEventArgs(newStatus, showId));
        }

    }

}
