/*
 * Hosts a WCF net.tcp service on localhost through which clients put graphics online, update, take
 * offline or clear them, and load or unload projects. The calls lowercase project and template
 * names and update the registries kept on Instance under RegistryLock. LoadedGraphics holds one
 * tuple per project and template: project, template, tags, aliases and the keepOnline flag.
 * LoadedProjects holds project names. Each change is then passed to viewers as a named command
 * through Instance.AddCommand, with ConvertTags shaping the tag payload. The constructor must run
 * first: it resets both registries and opens the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy.Helpers;
using Newtonsoft.Json;
using System.ServiceModel;
using BLSoft;
using Chameleon.API;
using NormeVex;
using NormeVex.Automation;

namespace SuperTicker.PlayerServer.Core
{
	/// <summary>
	/// One instance serves every client and calls can arrive concurrently, so the loaded graphics
	/// and projects lists are shared across callers and read and changed under RegistryLock.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, 
		ConcurrencyMode = ConcurrencyMode.Multiple, 
		IncludeExceptionDetailInFaults = true)]
	internal class ChameleonService : IChameleon, IDisposable
    {
	    /// <summary>
	    /// Held weakly, so this service does not keep the Instance alive; its owner must hold the
	    /// strong reference.
	    /// </summary>
	    protected WeakReference<Instance> _instance;
	    private ServiceHost _serviceHost;
	    /// <summary>
	    /// Overwritten by every SetOnline call with that caller's channel, so it refers to the most
	    /// recent SetOnline caller only.
	    /// </summary>
	    public IChameleonCallback Callback;
	    /// <summary>
	    /// Static, so it is one lock for all code in the process that touches the two registries,
	    /// not one per service object.
	    /// </summary>
	    internal static readonly object RegistryLock = new object();

	    public ChameleonService(Instance instance, string endpoint, int port)
	    {
	        try
	        {
	            // Both registries are replaced with empty lists here, so anything an earlier
	            // service left on this Instance is dropped.
	            Instance = instance;

	            Instance.LoadedProjects = new List<string>();
	            Instance.LoadedGraphics =
	                new List<Tuple<string, string, IDictionary<string, TagData>, IDictionary<string, string>, bool>>();


	            // The host is given this object as its single instance, matching the
	            // InstanceContextMode.Single attribute; every client shares its state.
	            _serviceHost = new ServiceHost(this);
	            var address = $"net.tcp://localhost:{port}/{endpoint}";
	            var binding = new NetTcpBinding()
	            {
	                Security = {Mode = SecurityMode.None}
	            };

	            _serviceHost.AddServiceEndpoint(typeof(IChameleon), binding, new Uri(address));

	            _serviceHost.Opened += (s, e) =>
	            {
	                ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI opened.");

	                // SEND CHAMELEON HANDSHAKE OUT TO ALL VIEWERS.
	                Instance.AddCommand("hello", null);
	            };
	            _serviceHost.Closed += (s, e) =>
	            {
	                ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI closed.");
	            };
	            _serviceHost.Faulted += (s, e) =>
	            {
	                ErrorLog.Log(ErrorLogType.Critical, "ChameleonAPI faulted.");
	            };
	            _serviceHost.UnknownMessageReceived += (s, e) =>
	            {
	                ErrorLog.Log(ErrorLogType.NetworkNotice, "ChameleonAPI recieved unknown message.");
	            };

	            _serviceHost.Open();
	        }
	        catch (Exception e)
	        {
	            // Construction failures are only logged; the object still exists, and Dispose then
	            // closes whatever host was created.
	            ErrorLog.Log("ChameleonService IPC.", e);
	        }
	    }

	    public void Dispose()
	    {
	        // After the first call the field is null, so further calls do nothing.
	        if (_serviceHost == null)
	            return;

	        _serviceHost.Close();
	        _serviceHost = null;
	    }

	    protected Instance Instance
	    {
	        get
	        {
	            Instance instance;
	            // Returns null once the target has been collected; the methods below dereference
	            // the result without checking.
	            if (!_instance.TryGetTarget(out instance))
	                return null;

	            return instance;
	        }
	        set { _instance = new WeakReference<Instance>(value); }
	    }

	    public void SetOnline(string assetName, string projectName, string templateName, IDictionary<string, TagData> tags, bool keepOnline)
	    {
	        ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.SetOnline called.");

	        // The overload called here logs again, so this path writes two log entries for one
	        // call.
	        SetOnline(assetName, projectName, templateName, tags, null, keepOnline);
	    }

        public void SetOnline(string assetName, string projectName, string templateName, IDictionary<string, TagData> tags, IDictionary<string, string> aliases, bool keepOnline)
        {
            // Lowercasing here and in the other calls lets lookups in LoadedGraphics match names
            // regardless of the caller's casing.
            projectName = projectName?.ToLower();
            templateName = templateName?.ToLower();

            ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.SetOnline called.");

            // GET CALLBACK UNIQUE TO CALLER (both forms of SetOnline come here)
            Callback = OperationContext.Current.GetCallbackChannel<IChameleonCallback>();

            try
            {
                lock (RegistryLock)
                {
                    // UPDATE LOADED GRAPHICS REGISTRY WITH GRAPHIC IMPLICIT LOAD.
                    var graphic = Instance.LoadedGraphics.FirstOrDefault(x => x.Item1 == projectName && x.Item2 == templateName);
                    // Not found and keepOnline false stores nothing; the online command is still
                    // sent.
                    if(graphic==null)
                    {
                        if (keepOnline)
                        {
                            // The caller's tags dictionary itself becomes Item3, and later
                            // SetOnline and Update calls merge into it.
                            graphic = new Tuple<string, string, IDictionary<string, TagData>, IDictionary<string, string>, bool>(projectName, templateName, tags, aliases, keepOnline);
                            Instance.LoadedGraphics.Add(graphic);
                        }
                    }
                    else
                    {
                        // Merging overwrites matching keys and keeps the rest: stored {a:1, b:2}
                        // plus incoming {b:3} gives {a:1, b:3}. A null tags throws here and is
                        // caught below, so no command goes out.
                        if (keepOnline)
                            foreach ( var kvp in tags )
                                graphic.Item3[kvp.Key] = kvp.Value;
                        else
                            Instance.LoadedGraphics.Remove(graphic);
                    }
                }

	            // Sent outside the lock with only the incoming tags and aliases, not the merged
	            // set held in the registry.
	            Instance.AddCommand("online",
	                new
	                {
	                    assetName = assetName,
	                    projectName = projectName,
	                    templateName = templateName,
	                    tags = ConvertTags(tags, aliases),
	                    keepOnline = keepOnline,
	                });
            }
            catch (Exception e)
            {
                ErrorLog.Log("ChameleonAPI.SetOnline", e);
            }
        }
        
	    public void SetOffline(string projectName, string templateName)
	    {
	        projectName = projectName?.ToLower();
	        templateName = templateName?.ToLower();

	        ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.SetOffline called.");

	        try
	        {
	            lock (RegistryLock)
	            {
	                // UPDATE LOADED GRAPHICS REGISTRY WITH GRAPHIC OFFLINE.
	                var graphic = Instance.LoadedGraphics.FirstOrDefault(x => x.Item1 == projectName && x.Item2 == templateName);
	                // The offline command is sent even if no entry was registered.
	                if (graphic != null)
	                    Instance.LoadedGraphics.Remove(graphic);
	            }

	            Instance.AddCommand("offline",
	                new
	                {
	                    projectName = projectName,
	                    templateName = templateName,
	                });
	        }
	        catch (Exception e)
	        {
	            ErrorLog.Log("ChameleonAPI.SetOffline", e);
	        }
	    }

	    public void Update(string projectName, string templateName, IDictionary<string, TagData> tags)
	    {
	        projectName = projectName?.ToLower();
	        templateName = templateName?.ToLower();

	        ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.Update called.");

	        try
	        {
	            lock (RegistryLock)
	            {
	                // UPDATE LOADED GRAPHICS REGISTRY WITH GRAPHIC UPDATE.
	                var graphic = Instance.LoadedGraphics.FirstOrDefault(x => x.Item1 == projectName && x.Item2 == templateName);
	                if (graphic==null)
	                {
	                    // An Update for a graphic not yet registered creates an entry marked
	                    // keepOnline with no aliases.
	                    graphic = new Tuple<string, string, IDictionary<string, TagData>, IDictionary<string, string>, bool>(projectName, templateName, tags, null, true);
	                    Instance.LoadedGraphics.Add(graphic);
	                }
	                else
	                {
                        foreach (var kvp in tags)
                            graphic.Item3[kvp.Key] = kvp.Value;                   
	                }
                
	                // Queued inside the lock, unlike the other calls. It uses the aliases stored
	                // by an earlier SetOnline, so they stay in force for later updates.
	                Instance.AddCommand("update",
	                    new
	                    {
	                        projectName = projectName,
	                        templateName = templateName,
	                        tags = ConvertTags(tags, graphic.Item4),
	                    });
	            }
	        }
	        catch (Exception e)
	        {
	            ErrorLog.Log("ChameleonAPI.Update", e);
	        }
        }

	    public void Clear(string projectName, string templateName)
	    {
	        projectName = projectName?.ToLower();
	        templateName = templateName?.ToLower();

	        ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.Clear called.");

	        try
	        {
	            lock (RegistryLock)
	            {
	                // UPDATE LOADED GRAPHICS REGISTRY WITH GRAPHIC CLEAR.
	                var graphic = Instance.LoadedGraphics.FirstOrDefault(x => x.Item1 == projectName && x.Item2 == templateName);
	                if (graphic != null)
	                    Instance.LoadedGraphics.Remove(graphic);
	            }
                
                // Clear has the same registry effect as SetOffline; only the command name differs.
                Instance.AddCommand("clear",
                    new
                    {
                        projectName = projectName,
                        templateName = templateName,
                    });
	        }
	        catch (Exception e)
	        {
	            ErrorLog.Log("ChameleonAPI.Clear", e);
	        }
	    }

        public void ClearAll(string projectName, bool animate)
        {
			// A null name makes the lowercasing below throw when the sequence is enumerated.
			ClearAll(new string[] { projectName }, animate);
        }

	    public void ClearAll(IEnumerable<string> projectNames, bool animate)
	    {
		    if (projectNames == null)
			    return;

		    // Select is lazy, so the lowered names are recomputed for every Contains call below,
		    // and the clearall command receives this deferred sequence rather than an array.
		    projectNames = projectNames.Select(x => x.ToLower());

			ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.ClearAll called.");

        	try
        	{
	            lock (RegistryLock)
	            {
	                // UPDATE LOADED GRAPHICS REGISTRY WITH GRAPHIC CLEAR.
	            	Instance.LoadedGraphics.RemoveAll(x => projectNames.Contains(x.Item1));
	            }

                Instance.AddCommand("clearall",
                    new
                    {
                        projectNames = projectNames,
                        animate = animate,
                    });
        	}
        	catch (Exception e)
        	{
        	    ErrorLog.Log("ChameleonAPI.ClearAll", e);
        	}
        }

		public static object ConvertTags(IDictionary<string, TagData> tags, IDictionary<string, string> aliases, String basePath = null )
		{
			// The payload is a one-element array whose element carries data and aliases, and that
			// array is what the commands send.
			var output = new dynamic[]
			{
				new CustomDynamic()
			};
			// Collects the lowercased tag keys and wrapped values; its Root becomes the data
			// member below.
			var builder = new NormeVex.DynamicTree();

			if (tags != null)
			{
				foreach (var kvp in tags)
				{
					// A tag that fails to convert is logged and skipped, and the remaining tags
					// are still added.
					try
					{
						object value = kvp.Value.GetValue();

						// SPECIAL CASE FOR RESOURCE TAGS, PLACE THEM UNDER API FOLDER FOR SAFETY.
						if (kvp.Value.Type == TagType.ResourceTag)
						{
							// Backslashes become forward slashes before URL encoding, so a path
							// like dir\a.png is encoded as dir/a.png.
							string encoded = HttpUtility.UrlEncode(((object)kvp.Value.GetValue()).ToString().Replace('\\', '/'));
							// With no basePath the value starts with /api/resource?path=,
							// otherwise with basePath followed by that text.
							value = String.Format("{0}/api/resource?path={1}", basePath??String.Empty, encoded);
						}

						object binding = BaseHandler.WrapValue(value);
						// Keys are lowercased, so two tags whose keys differ only in case go to
						// the same key in the builder.
						builder.AddValue(kvp.Key.ToLower(), binding);
					}
					catch (Exception e)
					{
						ErrorLog.Log("ConvertTags", e);
					}
				}
			}

			dynamic convert = output[0];
			convert.data = builder.Root;
			convert.aliases = aliases;

			JsonConvert.SerializeObject(output, Formatting.Indented);

			return output;
		}

	    public void LoadProject(string projectName)
	    {
	        // Null or empty names are ignored with no log entry and no command.
	        if (string.IsNullOrEmpty(projectName))
	            return;

            LoadProjects(new string[] { projectName.ToLower() });
	    }

	    public void LoadProjects(IEnumerable<string> projectNames)
	    {
		    if (projectNames == null)
			    return;

		    projectNames = projectNames.Select(x => x.ToLower());

			ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.LoadProjects called.");

		    // Materialised once so the registry update and the command use the same lowered names.
		    var loaded = projectNames as string[] ?? projectNames.ToArray();
		    lock (RegistryLock)
		    {
		        Instance.LoadedProjects.AddRange(loaded);
                // Adding and then taking Distinct keeps each name once in first-seen order: [a, b]
                // plus [b, c] gives [a, b, c].
                Instance.LoadedProjects = Instance.LoadedProjects.Distinct().ToList();
		    }

            // The command lists every name passed in, including names that were already loaded.
            // Nothing in this method is caught, so an exception reaches the caller.
            dynamic output = new CustomDynamic();
		    output.projects = loaded;
			Instance.AddCommand("load", output);
        }

        public void UnloadProject(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
	            return;

			ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.UnloadProject called.");

            // UnloadProjects logs again, so one call writes two log entries.
            UnloadProjects(new[] { projectName.ToLower() });
        }

        public void UnloadProjects(IEnumerable<string> projectNames)
        {
            if (projectNames == null)
	            return;

            projectNames = projectNames.Select(x => x.ToLower());

			ErrorLog.Log(ErrorLogType.Read, "ChameleonAPI.UnloadProjects called.");

			// REMOVE ALL RELEVANT LOADED GRAPHICS.
			var loaded = projectNames as string[] ?? projectNames.ToArray();
            // Graphics are dropped for every project named, also one whose graphics were put
            // online without an explicit load, and the unload command lists every name passed in.
            lock (RegistryLock)
            {
                foreach (var project in loaded)
                {
                    Instance.LoadedGraphics.RemoveAll(x => x.Item1 == project);
                    // One Remove is enough because LoadProjects keeps LoadedProjects free of
                    // duplicates.
                    Instance.LoadedProjects.Remove(project);
                }
            }

            Instance.AddCommand("unload", 
                new 
                {
                    projects=loaded,
                });
        }
	}
}
