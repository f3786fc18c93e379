// Stand-in for the Ross XPression renderer: scenes, scene groups, their director and objects.
// Putting a scene online, updating it, taking it offline or clearing it writes a log line with
// the values of its objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace XPression
{
    public interface xpScene : IxpScene
    {
    }

    public interface xpSceneGroup : xpScene
    {
        int SceneCount { get; }
        bool GetScene(int Index, out xpScene Scene);
        void ClearScenes();
        bool AddScene(xpScene Scene);
        bool Start();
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

        internal virtual xpSceneClass Copy()
        {
            var copy = new xpSceneClass(ProjectImpl, Name) { IsChild = IsChild, Tag = Tag };
            copy.Objects.AddRange(Objects.Select(o => new xpBaseObjectClass(copy.Objects, o.Name)));
            return copy;
        }

        internal virtual string Describe() => Name + ": " + string.Join(", ", Objects.OfType<IxpElement>().Select(o => $"{((xpBaseObject)o).Name}={o.AsString("")}"));

        internal void TakeOffline()
        {
            IsOnline = false;
            ProjectImpl.Online.Remove(this);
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

        public bool SetOnline(int FrameBufferIndex, int LayerIndex = 0, int DirectorPosition = -1, xpTransition Transition = null)
        {
            xpEngineClass.Log($"{(IsOnline ? "updated" : "online")} on {FrameBufferIndex}/{LayerIndex} {Describe()}");
            FrameBuffer = FrameBufferIndex;
            Layer = LayerIndex;
            if (!IsOnline)
                ProjectImpl.Online.Add(this);
            IsOnline = true;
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

        public bool Play(bool WaitFor = false, int TimeOut = -1) => true;

        public bool Prepare(double dirPosition = -1D) => true;

        public bool GetMetadata(out xpMetadata Metadata) { Metadata = null; return false; }

        public bool CreateMetadata(out xpMetadata Metadata) { Metadata = null; return false; }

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
            return true;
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
        public string TypeName => "Text";
        public IBoundingBox BoundingBox => this;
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

        public bool GetFirstChild(out xpBaseObject BaseObject)
        {
            BaseObject = null;
            return false;
        }

        public bool GetMetadata(out xpMetadata Metadata) { Metadata = null; return false; }

        public bool CreateMetadata(out xpMetadata Metadata) { Metadata = null; return false; }
    }
}
