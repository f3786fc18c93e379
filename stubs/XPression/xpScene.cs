// Stand-in for the Ross XPression renderer: scenes, scene groups, their director and objects.
// Putting a scene online, updating it, taking it offline or clearing it writes a log line with
// the values of its objects. A scene with a play time goes offline by itself when the time is up,
// and a group plays its scenes one after another, each for its own time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace XPression
{
    public interface xpScene : IxpScene
    {
        event IxpSceneEvents_OnOnlineStateEventHandler OnOnlineState;
    }

    public interface xpSceneGroup : xpScene
    {
        int SceneCount { get; }
        bool GetScene(int Index, out xpScene Scene);
        void ClearScenes();
        bool AddScene(xpScene Scene);
        bool Start();
        event IxpSceneGroupEvents_OnSceneStateEventHandler OnSceneState;
    }

    public interface xpSceneDirector : IxpSceneDirector
    {
    }

    public interface xpBaseObject : IxpBaseObject
    {
    }

    public class xpSceneClass : xpScene, xpSceneDirector
    {
        private static int lastId;
        /// <summary>Counts the times the scene went on or off air; a timer of an earlier time does nothing.</summary>
        private int airing;

        internal xpSceneClass(xpProjectClass project, string name)
        {
            ProjectImpl = project;
            Name = name;
            ID = ++lastId;
        }

        internal xpProjectClass ProjectImpl { get; }
        internal List<xpBaseObject> Objects { get; } = new List<xpBaseObject>();
        internal int FrameBuffer { get; private set; }
        internal int Layer { get; private set; }
        /// <summary>The seconds the scene plays; 0 plays it until it is taken off.</summary>
        internal double Seconds { get; set; }

        public event IxpSceneEvents_OnOnlineStateEventHandler OnOnlineState;

        internal virtual xpSceneClass Copy()
        {
            var copy = new xpSceneClass(ProjectImpl, Name) { IsChild = IsChild, Tag = Tag, Seconds = Seconds };
            copy.Objects.AddRange(Objects.Select(o => new xpBaseObjectClass(copy.Objects, o.Name)));
            return copy;
        }

        internal virtual string Describe() => Name + ": " + string.Join(", ", Objects.OfType<IxpElement>().Select(o => $"{((xpBaseObject)o).Name}={o.AsString("")}"));

        internal void TakeOffline()
        {
            Interlocked.Increment(ref airing);
            IsOnline = false;
            lock (ProjectImpl.Online)
                ProjectImpl.Online.Remove(this);
        }

        /// <summary>Runs the action after the seconds, unless the scene went on or off air since.</summary>
        internal void After(double seconds, Action action)
        {
            var time = airing;
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ => { if (time == airing) action(); });
        }

        /// <summary>The scene's time is up: it goes offline by itself.</summary>
        internal void End()
        {
            xpEngineClass.Log($"ended {Name}");
            TakeOffline();
            OnOnlineState?.Invoke(this, OnlineState.osNone);
        }

        public string Name { get; set; }
        public int Tag { get; set; }
        public int ID { get; }
        public bool IsChild { get; internal set; }
        public virtual bool IsGroup => false;
        public bool IsOnline { get; private set; }
        public int DefaultFramebufferID { get; set; }
        public int DefaultFramebufferLayer { get; set; }
        public xpSceneDirector SceneDirector => this;
        public xpProject Project => ProjectImpl;

        /// <summary>
        /// The transition and director position are ignored here: the scene switches at once and
        /// only a log line records it, where XPression would run the transition.
        /// </summary>
        public bool SetOnline(int FrameBufferIndex, int LayerIndex = 0, int DirectorPosition = -1, xpTransition Transition = null)
        {
            xpEngineClass.Log($"{(IsOnline ? "updated" : "online")} on {FrameBufferIndex}/{LayerIndex} {Describe()}");
            FrameBuffer = FrameBufferIndex;
            Layer = LayerIndex;
            lock (ProjectImpl.Online)
                if (!IsOnline)
                    ProjectImpl.Online.Add(this);
            IsOnline = true;
            Interlocked.Increment(ref airing);
            if (Seconds > 0)
                After(Seconds, End);
            return true;
        }

        public bool SetOffline(xpTransition Transition = null)
        {
            xpEngineClass.Log($"offline {Name}");
            TakeOffline();
            return true;
        }

        public bool GetOnline(out int FrameBufferIndex, out int LayerIndex)
        {
            FrameBufferIndex = FrameBuffer;
            LayerIndex = Layer;
            return IsOnline;
        }

        public bool GetCopy(ref xpScene Scene)
        {
            Scene = Copy();
            return true;
        }

        public bool GetObject(int Index, out xpBaseObject BaseObject)
        {
            BaseObject = Index >= 0 && Index < Objects.Count ? Objects[Index] : null;
            return BaseObject != null;
        }

        public bool GetFirstPublished(out xpBaseObject BaseObject) => GetObject(0, out BaseObject);

        public xpBaseObject GetNextPublished(xpBaseObject Current)
        {
            GetObject(Objects.IndexOf(Current) + 1, out var next);
            return next;
        }

        /// <summary>
        /// Play and Prepare do nothing and report success here, while XPression runs or readies the
        /// scene director's timeline.
        /// </summary>
        public bool Play(bool WaitFor = false, int TimeOut = -1) => true;

        public bool Prepare(double dirPosition = -1D) => true;

        public bool GetMetadata(out xpMetadata Metadata) { Metadata = null; return false; }

        public bool CreateMetadata(out xpMetadata Metadata) { Metadata = null; return false; }

        /// <summary>
        /// CreateObject, like GetMetadata and CreateMetadata above, always fails here, where
        /// XPression creates the object.
        /// </summary>
        public bool CreateObject(string ObjType, out xpBaseObject NewObject, xpBaseObject ParentObject = null) { NewObject = null; return false; }
    }

    public class xpSceneGroupClass : xpSceneClass, xpSceneGroup
    {
        internal xpSceneGroupClass(xpProjectClass project, string name) : base(project, name)
        {
        }

        internal List<xpScene> Scenes { get; } = new List<xpScene>();

        internal override xpSceneClass Copy()
        {
            var copy = new xpSceneGroupClass(ProjectImpl, Name) { Tag = Tag };
            copy.Scenes.AddRange(Scenes.Select(s => ((xpSceneClass)s).Copy()));
            return copy;
        }

        internal override string Describe() => Name + " [" + string.Join("; ", Scenes.Select(s => ((xpSceneClass)s).Describe())) + "]";

        public override bool IsGroup => true;
        public event IxpSceneGroupEvents_OnSceneStateEventHandler OnSceneState;
        public int SceneCount => Scenes.Count;

        public bool GetScene(int Index, out xpScene Scene)
        {
            Scene = Index >= 0 && Index < Scenes.Count ? Scenes[Index] : null;
            return Scene != null;
        }

        public void ClearScenes() => Scenes.Clear();

        public bool AddScene(xpScene Scene)
        {
            if (Scene != null)
                Scenes.Add(Scene);
            return Scene != null;
        }

        public bool Start()
        {
            xpEngineClass.Log($"started {Describe()}");
            After(0, PlayNext);
            return true;
        }

        /// <summary>
        /// Plays the first scene of the group for its time, then takes it out and plays the next;
        /// when none is left the group goes offline.
        /// </summary>
        private void PlayNext()
        {
            var scene = (xpSceneClass)Scenes.FirstOrDefault();
            if (scene == null)
            {
                End();
                return;
            }
            xpEngineClass.Log($"playing {Name} {scene.Describe()}");
            OnSceneState?.Invoke(scene, (int)OnlineState.osOnline);
            if (scene.Seconds > 0)
                After(scene.Seconds, () =>
                {
                    Scenes.Remove(scene);
                    OnSceneState?.Invoke(scene, (int)OnlineState.osNone);
                    PlayNext();
                });
        }
    }

    /// <summary>A published text object; its text is set and read as an IxpElement.</summary>
    public class xpBaseObjectClass : xpBaseObject, IxpElement, IBoundingBox
    {
        private readonly List<xpBaseObject> siblings;
        private string text;

        internal xpBaseObjectClass(List<xpBaseObject> siblings, string name)
        {
            this.siblings = siblings;
            Name = name;
        }

        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public double PosX { get; set; }
        /// <summary>
        /// Every object reports the type Text here, whatever its type would be in XPression.
        /// </summary>
        public string TypeName => "Text";
        public IBoundingBox BoundingBox => this;
        /// <summary>
        /// The bounding box is a fixed unit square at the origin here, not the object's real size
        /// and place as XPression reports them.
        /// </summary>
        public double Width => 1;
        public double Height => 1;
        public double MinX => 0;
        public double MinY => 0;
        public double MaxX => 1;
        public double MaxY => 1;

        public string AsString(string Default = null) => text ?? Default;

        public bool SetString(string Value)
        {
            text = Value;
            return true;
        }

        public bool GetNextSibling(out xpBaseObject BaseObject)
        {
            var index = siblings.IndexOf(this) + 1;
            BaseObject = index < siblings.Count ? siblings[index] : null;
            return BaseObject != null;
        }

        /// <summary>
        /// Objects have no children here, so this always fails; XPression returns the object's
        /// first child when it has one.
        /// </summary>
        public bool GetFirstChild(out xpBaseObject BaseObject)
        {
            BaseObject = null;
            return false;
        }

        public bool GetMetadata(out xpMetadata Metadata) { Metadata = null; return false; }

        public bool CreateMetadata(out xpMetadata Metadata) { Metadata = null; return false; }
    }
}
