/*
 * Keeps a list of wait handles for each name, all under one lock. SignalEvent sets each handle
 * listed under a name, so every waiter on its own AutoResetEvent is released by one signal.
 */
using System.Collections.Generic;
using System.Threading;

namespace BLSoft
{
    /// <summary>
    /// Named signals: SignalEvent sets every handle registered under that name.
    /// </summary>
    public static class EventManager
    {
        /// <summary>
        /// Lists stay in the map once created, even when emptied. A handle registered twice is held
        /// twice.
        /// </summary>
        private static readonly Dictionary<string, List<EventWaitHandle>> events = new Dictionary<string, List<EventWaitHandle>>();

        public static void RegisterEvent(string name, AutoResetEvent handle)
        {
            lock (events)
            {
                if (!events.TryGetValue(name, out var handles))
                    events[name] = handles = new List<EventWaitHandle>();
                handles.Add(handle);
            }
        }

        public static void UnregisterEvent(string name, AutoResetEvent handle)
        {
            lock (events)
            {
                if (events.TryGetValue(name, out var handles))
                    handles.Remove(handle);
            }
        }

        public static void SignalEvent(string name)
        {
            lock (events)
            {
                // An unknown name is ignored.
                if (events.TryGetValue(name, out var handles))
                    handles.ForEach(h => h.Set());
            }
        }
    }
}
