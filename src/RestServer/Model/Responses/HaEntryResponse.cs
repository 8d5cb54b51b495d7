/*
 * Response body for one remote HA peer: its id, count of updates received and LastSeen as a
 * TimeSpan, filled by Mapping from HaEntry.
 */
using System;

namespace TorroVo.RestServer.Model.Responses
{
    public class HaEntryResponse
    {
        public string Id { get; set; }
        public int UpdatesReceived { get; set; }
        public TimeSpan LastSeen { get; set; }
    }
}
