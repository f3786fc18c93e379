/*
 * Holds a list of Instance objects that starts empty; callers can add or remove items but cannot
 * replace it.
 */
using SuperTicker.Common;
using System.Collections.Generic;

namespace SuperTicker.PlayerServer.Core {
    public class InstanceManager {
        public InstanceManager() {
            Instances = new List<Instance>();
        }

        public List<Instance> Instances { get; private set; }
    }
}
