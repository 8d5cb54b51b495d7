/*
 * Response bodies for message-waiting data: the last Exchange MWI state, per-user notify and
 * subscribe counters, and a user-level wrapper combining them with update time and duration.
 * Mapping fills them from ExchMwi, UserMwiCounters and LyncUser respectively.
 */
using System;

namespace TorroVo.RestServer.Model.Responses
{
    public class ExchMwiResponse
    {
        public bool MessageWaiting { get; set; }
        public int UnreadVoiceMailCount { get; set; }
        public int ReadVoiceMailCount { get; set; }
    }

    /// <summary>
    /// Each counter is copied by AutoMapper from the matching UserMwiCounters member, so renaming a
    /// property here makes the startup validation in Mapping throw.
    /// </summary>
    public class MwiCountersResponse
    {
        public int LyncMwiNotifyReceived { get; set; }
        public int LyncMwiNotifyNoProxySubscriber { get; set; }
        public int ProxyNotifySendFail { get; set; }
        public int LyncRedundantMwiIgnored { get; set; }
        public int ProxyNotifySendOk { get; set; }
        public int ProxySubscribeDeclinedUnknownUser { get; set; }
        public int ProxyNotifySkipNoExchMwi { get; set; }
        public int ProxySubscribeReceived { get; set; }
        public int ProxySubscribeSessionTerminated { get; set; }
        public int ProxySubscribeSessionExpired { get; set; }
        public int ProxySubscribeRefreshReceived { get; set; }
        public int ProxyCurrentSubscribeSessions { get; set; }
        public int ProxyPollingRequests { get; set; }
        public int ProxyUnsolicitedNotifySendOk { get; set; }
        public int ProxyUnsolicitedNotifySendFail { get; set; }
        public int ProxyUnsolicitedNotifySendSkip { get; set; }
        public int ProxyRedirectToOwner { get; set; }
        public int ProxyRedirectFail { get; set; }
    }

    public class UserMwiResponse
    {
        /// <summary>
        /// Nested objects are mapped through the ExchMwi and UserMwiCounters maps declared in
        /// Mapping.
        /// </summary>
        public ExchMwiResponse LastMwi { get; set; }
        public DateTime MwiUpdateTime { get; set; }
        public TimeSpan MwiUpdateDuration { get; set; }
        public MwiCountersResponse UserMwiCounters { get; set; }
    }
}
