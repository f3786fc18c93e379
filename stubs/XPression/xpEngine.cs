// Stand-in for the Ross XPression renderer (a Windows COM engine, not available here): the engine.
// It keeps projects read from plain text project files (see xpProject.cs) in memory, and writes a
// line to the log for every scene put online, updated, taken offline or cleared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BLSoft;

namespace XPression
{
    public interface xpEngine : IxpEngine
    {
        event IxpEngineEvents_OnGPIEventHandler OnGPI;
    }

    public class xpEngineClass : xpEngine
    {
        private readonly List<xpProjectClass> projects = new List<xpProjectClass>();

        public event IxpEngineEvents_OnGPIEventHandler OnGPI;

        /// <summary>A general purpose input of the (absent) video hardware changed.</summary>
        public void TriggerGPI(int board, int pin, bool state) => OnGPI?.Invoke(board, pin, state);

        internal static void Log(string text) => ErrorLog.Log(ErrorLogType.Info, "XPression", text);

        public int ProjectCount => projects.Count;

        public bool LoadProject(string FileName)
        {
            projects.Clear();
            return AddProject(FileName, true);
        }

        public bool AddProject(string FileName, bool Activate = true)
        {
            if (!File.Exists(FileName))
            {
                Log($"project file not found: {FileName}");
                return false;
            }
            projects.Add(xpProjectClass.Read(this, FileName));
            Log($"loaded project {FileName}");
            return true;
        }

        public bool RemoveProject(xpProject Project) => projects.Remove(Project as xpProjectClass);

        public bool GetProjectByName(string Name, out xpProject Project)
        {
            Project = projects.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
            return Project != null;
        }

        public bool ClearFrameBufferLayer(int Index, int LayerIndex)
        {
            foreach (var project in projects)
                lock (project.Online)
                    foreach (var scene in project.Online.Where(s => s.FrameBuffer == Index && s.Layer == LayerIndex).ToList())
                        scene.TakeOffline();
            Log($"cleared frame buffer {Index} layer {LayerIndex}");
            return true;
        }
    }
}
