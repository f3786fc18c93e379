/*
 * Pages a scene group through data. The group's authored scenes become template 1 and copies of
 * them become further templates; each page is one template filled with the next content item and
 * added to the live group. OnOnline resets the group and queues the first page. When a page's last
 * scene goes online, OnSceneState queues the next page, and when that scene leaves, its template
 * returns to AvailableTemplates for reuse. Each scene's Tag holds its template id in bits 8 to 15
 * and first/last flags in the low bits. The run ends with EndScene when no matching item is left
 * or QueueNext fails.
 */
using SuperTicker.ClientAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using XPression;
using IDataProvider = SuperTicker.ClientAPI.IDataProvider;

namespace SuperTicker.RossClient
{
    /// <summary>
    /// One page's set of scenes. Each scene carries the page Id shifted into bits 8 to 15 of its
    /// Tag, and Content holds the first content item applied to the page.
    /// </summary>
    class TemplateGroup
    {
        public TemplateGroup(int id)
        {
            Id = id;
            Scenes = new List<xpScene>();
        }

        /// <summary>
        /// Copies each scene with GetCopy and tags the copy with the new id; a scene whose copy
        /// fails is left out of the clone.
        /// </summary>
        public TemplateGroup Clone(int id)
        {
            TemplateGroup group = new TemplateGroup(id);

            foreach (var scene in Scenes)
            {
                xpScene newscene = null;
                if (scene.GetCopy(ref newscene))
                {
                    newscene.Tag = group.Id << 8;
                    group.Scenes.Add(newscene);
                }
            }

            return group;
        }

        public int Id { get; set; }
        public List<xpScene> Scenes { get; set; }
        public object Content { get; set; }
    }

    class SceneGroup : Scene
    {
        private const int FirstSceneMask = 2;
        private const int LastSceneMask = 4;
        /// <summary>
        /// Bits 8 to 15 hold the template id, which leaves room for ids 1 to 255; bits 1 and 2 are
        /// the first and last flags.
        /// </summary>
        private const int TemplateIdMask = 0xFF00;
    
        public SceneGroup(xpEngine engine, xpProject project, string sceneName, IDataAccess dataAccess) : base(engine, project, sceneName, dataAccess)
        {
            Templates = new List<TemplateGroup>();
            AvailableTemplates = new Queue<TemplateGroup>();
        }

        private List<TemplateGroup> Templates { get; set; }
        private Queue<TemplateGroup> AvailableTemplates { get; set; }
        private xpScene EndScene { get; set; }
        private IDataProvider DataProvider { get; set; }
        private long? CurrentContentGroupId { get; set; }

        private int ChildCount { get; set; }
        private bool OutOfData { get; set; }

        private TemplateGroup AddTemplateGroup(xpSceneGroup group)
        {
            // A null group falls back to the group scene that GetScene returns.
            if (group == null) group = GetScene() as xpSceneGroup;

            // The first call moves the authored scenes out of the group into template 1 and
            // empties the group, so pages are later added to it one at a time.
            if (Templates.Count == 0)
            {
                TemplateGroup templateGroup = new TemplateGroup(1);
                Templates.Add(templateGroup);

                for (int i = 0; i < group.SceneCount; i++)
                {
                    xpScene scene;
                    if (group.GetScene(i, out scene))
                    {
                        scene.Tag = templateGroup.Id << 8;
                        templateGroup.Scenes.Add(scene);
                    }
                }

                group.ClearScenes();

                return templateGroup;
            }
            else
            {
                // Later templates copy template 1; with two templates already present, the clone
                // gets id 3.
                TemplateGroup templateGroup = Templates[0].Clone(Templates.Count + 1);
                Templates.Add(templateGroup);

                return templateGroup;
            }
        }

        private int QueueNext(xpSceneGroup group)
        {
            // Once EndScene has been added, no further page is queued until Setup resets the flag.
            if (OutOfData)
                return -1;

            // Runs on an STA thread. If the wait is cancelled, RunTask returns 0 here rather than
            // -1.
            return STATaskScheduler.Instance.RunTask(() =>
            {
                try
                {
                    DataProvider.Refresh(false);
                    dynamic content = ((List<object>)DataProvider.Content).FirstOrDefault();
                    if (content != null)
                    {
                        dynamic obj = SuperTicker.ClientAPI.ContentManager.GetGroupId(content);
                        // CurrentContentGroupId is null only for the first page after Setup. Later
                        // items must share its group id, so an item from another group ends the
                        // run.
                        if (CurrentContentGroupId == null || obj == CurrentContentGroupId)
                        {
                            CurrentContentGroupId = obj;

                            TemplateGroup templateGroup = null;

                            // Freed templates are reused first, so new clones are made only while
                            // more pages overlap than templates exist.
                            if (AvailableTemplates.Count > 0)
                            {
                                templateGroup = AvailableTemplates.Dequeue();
                            }
                            else
                            {
                                templateGroup = AddTemplateGroup(group);
                            }

                            int count = ApplyContent(templateGroup, (List<object>)DataProvider.Content, true);

                            Enqueue(group, templateGroup, (List<object>)DataProvider.Content);

                            // The item is removed only after it has been applied and its scenes
                            // added to the group.
                            DataProvider.Pop();
                            DataProvider.Refresh(true);

                            return count;
                        }
                    }
                }
                catch (Exception ex)
                {
                    BLSoft.ErrorLog.Log("QueueNext", ex);
                }

                // Reached when there is no item, when the group id changed, or after a logged
                // exception.
                group.AddScene(EndScene);
                OutOfData = true;

                return -1;
            }, cancelSource.Token);
        }

        /// <summary>
        /// Sums, over the template's scenes, the counts returned by the four-argument ApplyContent.
        /// </summary>
        private int ApplyContent(TemplateGroup templateGroup, IList<object> content, bool removePageBreaks)
        {
            int count = 0;
            templateGroup.Content = content.FirstOrDefault();
            foreach (var scene in templateGroup.Scenes)
            {
                count += ApplyContent(scene, content, removePageBreaks, false);
            }
            return count;
        }

        private bool IsSceneInGroup(xpSceneGroup group, xpScene scene)
        {
            bool inScene = false;

            for (int x = 0; x < group.SceneCount; x++)
            {
                xpScene scene2 = null;
                if (group.GetScene(x, out scene2))
                {
                    // Matches by Tag alone (template id plus flags), not by scene identity.
                    if (scene2.Tag == scene.Tag)
                    {
                        inScene = true;
                        break;
                    }
                }
            }

            return inScene;
        }
        
        private void Enqueue(xpSceneGroup group, TemplateGroup templateGroup, IList<object> content)
        {
            xpScene lastscene = null;

            foreach (xpScene scene in templateGroup.Scenes)
            {
                // Clears the flags left from this template's previous page while keeping its id.
                scene.Tag &= TemplateIdMask; //Reset low bits

                // A scene whose name starts with "^" is shown only when FindContent finds content
                // for its lower-cased name.
                if (scene.Name.StartsWith("^"))
                {
                    var match = SuperTicker.ClientAPI.ContentManager.FindContent(content, scene.Name.ToLower());
                    if (match == null)
                        continue;
                }

                // Scenes with nothing drawable are skipped, so the first flag goes to the first
                // scene actually added.
                if (HasVisibleChild(scene))
                {
                    group.AddScene(scene);

                    if (lastscene == null)
                    {
                        scene.Tag |= FirstSceneMask;
                    }

                    lastscene = scene;
                }
            }

            // If no scene qualifies, no scene carries the last flag, so OnSceneState neither
            // queues a further page nor frees this template.
            if (lastscene != null)
            {
                lastscene.Tag |= LastSceneMask;
            }
        }

        private bool HasVisibleChild(xpScene scene)
        {
            xpBaseObject obj;
            // Walks the scene's top-level objects depth first. An invisible object hides its whole
            // subtree, and a visible object that draws nothing is searched through.
            if (scene.GetObject(0, out obj))
            {
                do
                {
                    if (obj.Visible)
                    {
                        if (IsRendered(obj))
                        {
                            return true;
                        }
                        else if (HasVisibleChild(obj))
                        {
                            return true;
                        }
                    }
                }
                while (obj.GetNextSibling(out obj));
            }

            return false;
        }

        private bool HasVisibleChild(xpBaseObject parent)
        {
            xpBaseObject obj;
            if (parent.GetFirstChild(out obj))
            {
                do
                {
                    if (obj.Visible)
                    {
                        if (IsRendered(obj))
                        {
                            return true;
                        }
                        else if (HasVisibleChild(obj))
                        {
                            return true;
                        }
                    }
                }
                while (obj.GetNextSibling(out obj));
            }

            return false;
        }

        private bool IsRendered(xpBaseObject obj)
        {
            // Lights and cameras never count; any other object counts when it is visible with a
            // nonzero width or height.
            return obj != null &&
                obj.TypeName != "DirLight" &&
                obj.TypeName != "OrthoCam" &&
                obj.TypeName != "PerspCam" &&
                obj.TypeName != "PointLight" &&
                obj.TypeName != "SpotLight" &&
                obj.Visible && (
                obj.BoundingBox.Width > 0 ||
                obj.BoundingBox.Height > 0);
        }

        /// <summary>
        /// Takes the provider that the group's pages read, and starts over.
        /// </summary>
        public override bool Setup(IDataProvider dataProvider)
        {
            DataProvider = dataProvider;
            OutOfData = false;
            CurrentContentGroupId = null;
            return base.Setup(dataProvider);
        }

        /// <summary>
        /// The group's items are taken by its pages (QueueNext), not when it goes online.
        /// </summary>
        public override int PopCount => 0;

        /// <summary>
        /// When a page's last scene starts, the next page is queued; when it ends, the page's
        /// template is free again.
        /// </summary>
        private void OnSceneState(xpScene scene, int state)
        {
            // Example: the single scene of a page from template 3 has Tag 0x0306; 0x0306 & 0xFF00
            // is 0x0300, and shifting right by 8 gives id 3.
            if ((scene.Tag & LastSceneMask) == 0)
                return;
            if (state == (int)OnlineState.osOnline)
                QueueNext(GetScene() as xpSceneGroup);
            else if (state == (int)OnlineState.osNone)
                AvailableTemplates.Enqueue(Templates.First(t => t.Id == (scene.Tag & TemplateIdMask) >> 8));
        }

        protected override void OnOnline(xpScene scene, int? framebufferIndex, int? layerOffset)
        {
            if (scene is xpSceneGroup group)
            {
                // A group is brought online by this class itself, with its first page queued
                // afresh, and then started; other scenes go through the base class.
                if (Templates.Count > 0)
                {
                    // After an earlier run all templates become free again. On the first run
                    // Templates is empty, so QueueNext harvests the authored scenes instead.
                    group.ClearScenes();
                    AvailableTemplates = new Queue<TemplateGroup>(Templates);
                }
                // Removing the handler first keeps repeated onlines from attaching it twice.
                group.OnSceneState -= OnSceneState;
                group.OnSceneState += OnSceneState;
                // The first page is added to the group before the group goes online and plays.
                QueueNext(group);
                // Null arguments fall back to the scene's default framebuffer and layer.
                scene.SetOnline(framebufferIndex ?? scene.DefaultFramebufferID, layerOffset ?? scene.DefaultFramebufferLayer);
                scene.SceneDirector.Play(false, -1);

                group.Start();

            }
            else
            {
                base.OnOnline(scene, framebufferIndex, layerOffset);
            }
        }


    }
}
