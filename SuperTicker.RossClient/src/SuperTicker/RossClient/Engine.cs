using NormeVex;
using BLSoft;
using SuperTicker.ClientAPI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices.ComTypes;
using Timer = System.Timers.Timer;
using System.Dynamic;

namespace SuperTicker.RossClient
{
    /// <summary>
    /// Exported through MEF as the IEngine implementation, so the host builds it through the
    /// parameterless constructor.
    /// </summary>
    [Export(typeof(IEngine))]
    public class Engine : IEngine
    {
        private IDataAccess DataAccess;
        private Dictionary<string, Project> Projects;
        internal XPression.xpEngine XPression { get; set; }


        public Engine()
        {
            Projects = new Dictionary<string, Project>();
        }

        public event EventHandler<GPIEventArgs> OnGpi;

        private void XPression_OnGPI(int BoardID, int PinID, bool PinState)
        {
            OnGpi(this, new GPIEventArgs { Board = BoardID, Index = PinID, State = PinState });
        }

        /// <summary>
        /// Creates the renderer (here its stand-in) and keeps the data access for the projects.
        /// </summary>
        public bool Initialize(IDataAccess dataAccess)
        {
            DataAccess = dataAccess;
            XPression = new XPression.xpEngineClass();
            XPression.OnGPI += XPression_OnGPI;
            return true;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Projects are cached by the exact path string, so one path always gets the same Project;
        /// a null or empty path returns null and caches nothing.
        /// </summary>
        public IProject GetProject(string path)
        {
            Project project = null;

            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (!Projects.TryGetValue(path, out project))
            {
                project = new Project(this, DataAccess, path);
                Projects.Add(path, project);
            }

            return project;
        }

        /// <summary>
        /// The engine project is looked up by the IProject Id (the file name without extension);
        /// the wrapper is disposed and dropped from the cache only when the engine still knows that
        /// project, so a later GetProject for its path builds it anew.
        /// </summary>
        public bool UnloadProject(IProject projectToUnload)
        {
            XPression.xpProject project;
            if (XPression.GetProjectByName(projectToUnload.Id, out project))
            {
                projectToUnload.Dispose();
                foreach (var path in Projects.Where(x => x.Value == projectToUnload).Select(x => x.Key).ToList())
                    Projects.Remove(path);
                return XPression.RemoveProject(project);
            }

            return false;
        }

        public string Name
        {
            get { return "XPression Client"; }
        }

        /// <summary>
        /// Reads the product version from the file holding this assembly, not from the assembly
        /// version attribute.
        /// </summary>
        public string Version
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion.ToString(); }
        }
    }
}
