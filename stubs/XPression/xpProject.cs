// Stand-in for the Ross XPression renderer: a project, read from a plain text file of its own.
// Each line names one item; "#" starts a comment:
//   scene NAME       a top-level scene; "scene NAME 2" plays it for 2 seconds, then it goes
//                    offline by itself (without a time it stays until it is taken off)
//   group NAME       a top-level scene group; the indented "scene" lines after it are its scenes
//   object NAME      a published text object of the scene above it (a name starting with "^"
//                    takes its value from the content, e.g. "^story.header")
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace XPression
{
    public interface xpProject : IxpProject
    {
    }

    public interface xpMaterial
    {
    }

    public interface xpMetadata
    {
    }

    public interface xpTransition
    {
    }

    public class xpProjectClass : xpProject
    {
        private readonly List<xpSceneClass> scenes = new List<xpSceneClass>();

        internal xpProjectClass(xpEngineClass engine, string fileName)
        {
            Engine = engine;
            FileName = fileName;
            Name = Path.GetFileNameWithoutExtension(fileName);
        }

        internal xpEngineClass Engine { get; }
        internal string Name { get; }
        internal List<xpSceneClass> Online { get; } = new List<xpSceneClass>();

        internal static xpProjectClass Read(xpEngineClass engine, string fileName)
        {
            var project = new xpProjectClass(engine, fileName);
            xpSceneGroupClass group = null;
            xpSceneClass scene = null;
            foreach (var raw in File.ReadAllLines(fileName))
            {
                var line = raw.Split('#')[0];
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                if (parts.Length < 2)
                    continue;
                var indented = char.IsWhiteSpace(line[0]);
                var words = parts[1].Split(' ');
                var seconds = parts[0] == "scene" && words.Length > 1 && double.TryParse(words.Last(), NumberStyles.Float, CultureInfo.InvariantCulture, out var time) ? time : 0;
                if (seconds > 0)
                    parts[1] = parts[1].Substring(0, parts[1].LastIndexOf(' ')).TrimEnd();
                switch (parts[0])
                {
                    case "group":
                        project.scenes.Add(scene = group = new xpSceneGroupClass(project, parts[1]));
                        break;
                    case "scene" when indented && group != null:
                        group.Scenes.Add(scene = new xpSceneClass(project, parts[1]) { IsChild = true, Seconds = seconds });
                        break;
                    case "scene":
                        project.scenes.Add(scene = new xpSceneClass(project, parts[1]) { Seconds = seconds });
                        group = null;
                        break;
                    case "object" when scene != null:
                        scene.Objects.Add(new xpBaseObjectClass(scene.Objects, parts[1]));
                        break;
                }
            }
            return project;
        }

        public string FileName { get; }

        public int SceneCount => scenes.Count;

        public string GetSceneName(int Index) => scenes[Index].Name;

        public bool GetScene(int Index, out xpScene Scene, bool AsCopy = true)
        {
            Scene = Index >= 0 && Index < scenes.Count ? (AsCopy ? scenes[Index].Copy() : scenes[Index]) : null;
            return Scene != null;
        }

        public bool GetSceneByName(string Name, out xpScene Scene, bool AsCopy = true)
        {
            var index = scenes.FindIndex(s => s.Name == Name);
            return GetScene(index, out Scene, AsCopy);
        }

        public bool GetMaterialByName(string Name, out xpMaterial Material) { Material = null; return false; }

        public bool MaterialExistsByName(string Name) => false;

        public xpMaterial CreateMaterial() => null;

        public bool CreateScene(bool AddToProject, out xpScene Scene) { Scene = null; return false; }
    }
}
