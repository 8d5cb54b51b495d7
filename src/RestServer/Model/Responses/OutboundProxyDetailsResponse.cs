/*
 * Response body for one outbound proxy, mapped from ProxyInfo: address, ProxyState, message and
 * reply counts, and nullable alive and dead timestamps with their durations.
 */
using System;

namespace TorroVo.RestServer.Model.Responses
{
    public class OutboundProxyDetailsResponse
    {
        public string Host { get; set; }
        public int Port { get; set; }

        public ProxyState State { get; set; }

        public int MsgsSent { get; set; }
        public int RepliesOk { get; set; }
        public int RepliesErr { get; set; }

        public DateTime? LastAlive { get; set; }
        public DateTime? LastDead { get; set; }
        public TimeSpan AliveDuration { get; set; }
        public TimeSpan DeadDuration { get; set; }
    }
}
