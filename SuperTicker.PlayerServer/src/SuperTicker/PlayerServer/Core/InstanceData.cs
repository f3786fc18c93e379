/*
 * ScheduledShow holds a show's name, id, optional layout id and start and end times. InstanceData
 * reads a few values from an Instance through a weak reference, so holding an InstanceData does
 * not keep that Instance alive, and each property returns null once the Instance has been
 * collected.
 */
using System;

namespace SuperTicker.PlayerServer.Core {
    public class ScheduledShow {
        public string Name { get; set; }
        public long ShowId { get; set; }
        public long? LayoutId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class InstanceData {
        /// <summary>
        /// Weak, so the Instance can be garbage-collected while this wrapper is still referenced.
        /// </summary>
        private readonly WeakReference<Instance> _instanceRef;

        public InstanceData(Instance instance) {
            _instanceRef = new WeakReference<Instance>(instance);
        }

        public string GraphicTemplate {
            get {
                Instance instance;
                if (_instanceRef.TryGetTarget(out instance)) {
                    return instance.GraphicTemplate;
                }

                return null;
            }
        }

        public DataBuilder Builder {
            get {
                Instance instance;
                if (!_instanceRef.TryGetTarget(out instance)) {
                    return null;
                }

                return instance.Builder;
            }
        }

        public string ProjectFolder {
            get {
                Instance instance;
                if (!_instanceRef.TryGetTarget(out instance)) {
                    return null;
                }

                // This one reads through Settings.PlayerSettings, so it needs both to be non-null
                // on a live Instance.
                return instance.Settings.PlayerSettings.ProjectFolder;
            }
        }
    }
}
