/*
 * Wraps one renderer project. The constructor derives an Id and an .xpf file name from the given
 * path. Then, on an STA scheduler thread, it finds the project in the engine or loads it there,
 * and wraps each top-level scene under its lower-cased name. RunTask with CancellationToken.None
 * blocks until that work ends, so Scenes is filled when the constructor returns, unless a logged
 * error stopped it part way. Dispose releases the wrappers and empties the dictionary.
 */
using SuperTicker.ClientAPI;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using XPression;


namespace SuperTicker.RossClient
{
    class Project : IProject
    {
        private xpProject project;

        public Project(Engine engine, IDataAccess dataAccess, string path)
        {
            Scenes = new Dictionary<string, IScene>();
            var dir = Path.GetDirectoryName(path);
            // Only the directory and base name of path are kept: "D:\a\ticker.xml" gives Id
            // "ticker" and FileName "D:\a\ticker.xpf".
            Id = Path.GetFileNameWithoutExtension(path);
            var filename = Id + ".xpf";
            FileName = Path.Combine(dir, filename);

            STATaskScheduler.Instance.RunTask(() =>
            {
                if (!engine.XPression.GetProjectByName(Id, out project))
                {
                    // The engine's first project is loaded; any later one is added next to the
                    // projects already open.
                    if (engine.XPression.ProjectCount == 0) //Load XPression Project
                    {
                        engine.XPression.LoadProject(FileName);
                    }
                    else //Add XPression Project
                    {
                        engine.XPression.AddProject(FileName, false);
                    }
                }

                // Loading or adding does not fill the project field, so the engine is asked again
                // by name.
                if (project != null || engine.XPression.GetProjectByName(Id, out project))
                {
                    for (int i = 0; i < project.SceneCount; i++)
                    {
                        string sceneName = project.GetSceneName(i);
                        xpScene scene;
                        
                        if (project.GetScene(i, out scene) && (!scene.IsChild))
                        {
                            var name = sceneName.ToLower();
                            // Scene names that differ only in case collapse to one key, and the
                            // first scene found keeps it.
                            if (!Scenes.ContainsKey(name))
                            {
                                // Group scenes get a SceneGroup, which pages content through
                                // copies of the group's own scenes.
                                if (scene.IsGroup)
                                {
                                    Scenes.Add(name, new SceneGroup(engine.XPression, project, sceneName, dataAccess));
                                }
                                else
                                {
                                    Scenes.Add(name, new Scene(engine.XPression, project, sceneName, dataAccess));
                                }
                            }
                        }
                    }
                }
            }, CancellationToken.None);
        }

        public void Dispose()
        {
            project = null;

            foreach (var item in Scenes)
            {
                if (item.Value != null)
                    item.Value.Dispose();
            }
            Scenes.Clear();
        }

        public string Id { get; private set; }
        public string FileName { get; private set; }
        public Dictionary<string, IScene> Scenes { get; private set; }
    }
}
