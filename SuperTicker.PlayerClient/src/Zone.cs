using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BLSoft;
using SuperTicker.ClientAPI;

namespace SuperTicker.PlayerClient
{
    /// <summary>
    /// One zone of a show's project: the graphics (scenes) that play in it, and the provider of
    /// the zone's content from the rundown. It plays one scene at a time, the one that the front
    /// item names; when that scene is done, the scene of the next item plays.
    /// </summary>
    public class Zone
    {
        private readonly IProject project;
        private readonly List<Scene> scenes = new List<Scene>();
        private Scene current;
        private int? outputIndex;

        public Zone(string name, IProject project, IDataAccess dataAccess)
        {
            Name = name;
            this.project = project;
            DataProvider = new DataProvider(name, dataAccess);
        }

        public string Name { get; private set; }

        public DataProvider DataProvider { get; private set; }

        /// <summary>
        /// Adds the project's scene of that name; a name the project lacks is logged.
        /// </summary>
        public void AddGraphic(dynamic type, dynamic name)
        {
            if (project.Scenes.TryGetValue(((string)name).ToLower(), out IScene impl))
            {
                var scene = new Scene(impl);
                scene.DoneEvent += (s, e) =>
                {
                    if (outputIndex.HasValue && scene == current)
                        Play(outputIndex);
                };
                scenes.Add(scene);
            }
            else
            {
                ErrorLog.Log(ErrorLogType.Warning, $"Zone {Name}: the project has no graphic '{name}' ({type})");
            }
        }

        /// <summary>
        /// Starts the zone's content again from the top of the rundown set; the zone's entry of the
        /// rundown (or its link, or null for a zone without one) names no more than the set does.
        /// </summary>
        public void ApplyRundown(dynamic rundownId, dynamic zoneRundown)
        {
            DataProvider.SetRundown((long)rundownId, zoneRundown);
        }

        /// <summary>
        /// Puts the scene that the front item names on air, or the first scene when it names none
        /// that the zone has.
        /// </summary>
        private bool Play(int? outputIndex)
        {
            DataProvider.Refresh(false);
            var name = DataProvider.TemplateName;
            var scene = current = scenes.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) ?? scenes.FirstOrDefault();
            if (scene == null)
                return false;
            scene.Setup(DataProvider);
            return scene.SetOnline(outputIndex, null);
        }

        public void SetOnline(int outputIndex, ManualResetEvent showCompleteEvent)
        {
            this.outputIndex = outputIndex;
            Play(outputIndex);
        }

        public void SetOffline()
        {
            outputIndex = null;
            foreach (var scene in scenes)
                scene.SetOffline();
        }

        public void Clear()
        {
            outputIndex = null;
            foreach (var scene in scenes)
                scene.Clear();
        }

        /// <summary>
        /// Takes the zone's graphics from the project data of a show that took over this project.
        /// </summary>
        public void UpdateGraphics(dynamic graphics, ManualResetEvent showCompleteEvent)
        {
            scenes.Clear();
            foreach (var graphic in graphics)
                if ((graphic.zone ?? "bug") == Name)
                    AddGraphic(graphic.type, graphic.name);
        }
    }
}
