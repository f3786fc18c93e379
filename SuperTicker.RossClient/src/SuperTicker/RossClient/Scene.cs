using BLSoft;
using SuperTicker.ClientAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using XPression;

namespace SuperTicker.RossClient
{
    /// <summary>
    /// A scene of the project put on air with content: each published object whose name starts
    /// with "^" takes the value that ContentManager.FindContent finds for that name in the content
    /// (for example "^story.header", or "^story.header[1]" for the second item).
    /// </summary>
    class Scene : IScene
    {
        private static readonly Regex RecordIndex = new Regex(@"^\^!?\w+\[(\d+)\]");

        protected readonly xpEngine engine;
        protected readonly xpProject project;
        protected readonly IDataAccess dataAccess;
        protected CancellationTokenSource cancelSource = new CancellationTokenSource();
        private IDataProvider dataProvider;
        private xpScene scene;

        public Scene(xpEngine engine, xpProject project, string sceneName, IDataAccess dataAccess)
        {
            this.engine = engine;
            this.project = project;
            this.dataAccess = dataAccess;
            Name = sceneName;
        }

        public string Name { get; private set; }

        public event EventHandler DoneEvent;

        /// <summary>
        /// How many content items the scene shows at once: one more than the highest item index
        /// its objects name.
        /// </summary>
        public int ReadCount
        {
            get
            {
                var names = new List<string>();
                var scene = GetScene();
                if (scene != null && scene.GetFirstPublished(out xpBaseObject obj))
                    for (; obj != null; obj = scene.GetNextPublished(obj))
                        names.Add(obj.Name);
                return names.Select(n => RecordIndex.Match(n)).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value) + 1).DefaultIfEmpty(1).Max();
            }
        }

        public virtual int PopCount => ReadCount;

        public bool IsOnline { get; private set; }

        public bool IsScroll => GetScene() is xpSceneGroup;

        /// <summary>
        /// The scene's own copy, taken from the project the first time.
        /// </summary>
        protected xpScene GetScene()
        {
            if (scene == null && project.GetSceneByName(Name, out scene, true))
                scene.OnOnlineState += OnOnlineState;
            return scene;
        }

        /// <summary>
        /// The scene went offline: when it was not asked to, it is done.
        /// </summary>
        private void OnOnlineState(xpScene scene, OnlineState state)
        {
            if (state != OnlineState.osNone || !IsOnline)
                return;
            IsOnline = false;
            DoneEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the content from the provider; true when there is some.
        /// </summary>
        public virtual bool Setup(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
            dataProvider.Refresh(false);
            return dataProvider.Content.Count > 0;
        }

        public bool SetOnline(int? framebufferIndex, int? layerOffset)
        {
            return STATaskScheduler.Instance.RunTask(() =>
            {
                var scene = GetScene();
                if (scene == null)
                    return false;
                if (dataProvider != null)
                {
                    ApplyContent(scene, dataProvider.Content, true, true);
                    for (int i = 0; i < PopCount; i++)
                        dataProvider.Pop();
                    dataProvider.Refresh();
                }
                IsOnline = true;
                OnOnline(scene, framebufferIndex, layerOffset);
                return true;
            }, cancelSource.Token);
        }

        protected virtual void OnOnline(xpScene scene, int? framebufferIndex, int? layerOffset)
        {
            scene.SetOnline(framebufferIndex ?? scene.DefaultFramebufferID, layerOffset ?? scene.DefaultFramebufferLayer);
        }

        public bool SetOffline()
        {
            IsOnline = false;
            return STATaskScheduler.Instance.RunTask(() => GetScene()?.SetOffline() ?? false, cancelSource.Token);
        }

        public bool Clear()
        {
            IsOnline = false;
            return STATaskScheduler.Instance.RunTask(() =>
            {
                var scene = GetScene();
                return scene != null && scene.GetOnline(out int framebuffer, out int layer) && engine.ClearFrameBufferLayer(framebuffer, layer);
            }, cancelSource.Token);
        }

        /// <summary>
        /// Fills the published objects from the content; gives the number filled. With
        /// removePageBreaks, form feeds are taken out of the text; with hideEmpty, objects that
        /// find no value are hidden and the others shown.
        /// </summary>
        protected int ApplyContent(xpScene scene, IList<object> content, bool removePageBreaks, bool hideEmpty)
        {
            int count = 0;
            if (!scene.GetFirstPublished(out xpBaseObject obj))
                return 0;
            for (; obj != null; obj = scene.GetNextPublished(obj))
            {
                if (!obj.Name.StartsWith("^"))
                    continue;
                object value = null;
                try
                {
                    value = ContentManager.FindContent(content, obj.Name.ToLower());
                }
                catch (Exception ex)
                {
                    ErrorLog.Log("ApplyContent " + obj.Name, ex);
                }
                var text = value?.ToString();
                if (text != null && removePageBreaks)
                    text = text.Replace("\f", "");
                if (hideEmpty)
                    obj.Visible = text != null;
                if ((obj as IxpElement)?.SetString(text ?? "") == true && text != null)
                    count++;
            }
            return count;
        }

        public virtual void Dispose()
        {
            cancelSource.Cancel();
            if (IsOnline)
            {
                IsOnline = false;
                GetScene()?.SetOffline();
            }
        }
    }
}
