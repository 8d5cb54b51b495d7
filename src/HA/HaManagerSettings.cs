using System;
using System.Collections.Generic;

namespace HA
{
    /// <summary>
    /// Where and how often a member announces itself, and what it tells its partners.
    /// </summary>
    class HaManagerSettings
    {
        public string MulticastIpAddress { get; set; }
        public int MulticastIpPort { get; set; }
        public TimeSpan AliveSendPeriod { get; set; }
        /// <summary>
        /// Only members of the same group see each other.
        /// </summary>
        public string Group { get; set; }
        public string Id { get; set; }
        public Dictionary<string, object> ImAliveExtraData { get; set; }
    }
}
