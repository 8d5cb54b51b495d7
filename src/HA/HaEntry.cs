using System;
using System.Collections.Generic;

namespace HA
{
    /// <summary>
    /// One member of an HA group, as this server knows it.
    /// </summary>
    class HaEntry
    {
        private DateTime _lastSeenTime;

        public string Id { get; }
        public bool IsLocal { get; }
        public Dictionary<string, object> ExtraData { get; private set; }
        public int UpdatesReceived { get; private set; }

        /// <summary>
        /// Time since the member's last ImAlive message.
        /// </summary>
        public TimeSpan LastSeen => DateTime.Now - _lastSeenTime;

        public HaEntry(string id, bool isLocal, Dictionary<string, object> extraData)
        {
            Id = id;
            IsLocal = isLocal;
            ExtraData = extraData ?? new Dictionary<string, object>();
            _lastSeenTime = DateTime.Now;
        }

        internal void Update(Dictionary<string, object> extraData)
        {
            ExtraData = extraData ?? new Dictionary<string, object>();
            UpdatesReceived++;
            _lastSeenTime = DateTime.Now;
        }
    }
}
