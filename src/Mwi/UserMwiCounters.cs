/*
 * Holds the MWI activity counters for one user, plus one process-wide Total instance of the same
 * type that sums every user. The fields are internal so that session handlers increment them
 * directly: per-user fields with ++ and Total fields through Interlocked. The public properties
 * are read-only views of the same fields.
 */
namespace TorroVo.Mwi
{
    class UserMwiCounters
    {
        /// <summary>
        /// Created lazily by the Total getter and never replaced afterwards.
        /// </summary>
        private static UserMwiCounters s_total;
        private static object s_syncRoot = new object();
        
        internal int _lyncMwiNotifyReceived;
        internal int _lyncMwiNotifyNoProxySubscriber;
        internal int _lyncRedundantMwiIgnored;
        internal int _proxyNotifySendFail;
        internal int _proxyNotifySendOk;

        internal int _proxySubscribeDeclinedUnknownUser;
        internal int _proxyNotifySkipNoExchMwi;
        internal int _proxySubscribeReceived;
        internal int _proxySubscribeSessionTerminated;
        internal int _proxySubscribeSessionExpired;
        internal int _proxySubscribeRefreshReceived;
        /// <summary>
        /// Unlike the other counters this one goes up and down: it is raised when a subscription is
        /// accepted and lowered when a session reaches the Terminated state.
        /// </summary>
        internal int _proxyCurrentSubscribeSessions;
        internal int _proxyPollingRequests;
        internal int _proxyUnsolicitedNotifySendOk;
        internal int _proxyUnsolicitedNotifySendFail;
        internal int _proxyUnsolicitedNotifySendSkip;

        internal int _proxyRedirectToOwner;
        internal int _proxyRedirectFail;

        public UserMwiCounters() { }

        public int LyncMwiNotifyReceived { get { return _lyncMwiNotifyReceived; } }
        public int LyncMwiNotifyNoProxySubscriber { get { return _lyncMwiNotifyNoProxySubscriber; } }
        public int ProxyNotifySendFail { get { return _proxyNotifySendFail; } }
        public int LyncRedundantMwiIgnored { get { return _lyncRedundantMwiIgnored; } }

        public int ProxyNotifySendOk { get { return _proxyNotifySendOk; } }
        public int ProxySubscribeDeclinedUnknownUser { get { return _proxySubscribeDeclinedUnknownUser; } }
        public int ProxyNotifySkipNoExchMwi { get { return _proxyNotifySkipNoExchMwi; } }
        public int ProxySubscribeReceived { get { return _proxySubscribeReceived; } }
        public int ProxySubscribeSessionTerminated { get { return _proxySubscribeSessionTerminated; } }
        public int ProxySubscribeSessionExpired { get { return _proxySubscribeSessionExpired; } }
        public int ProxySubscribeRefreshReceived { get { return _proxySubscribeRefreshReceived; } }
        public int ProxyCurrentSubscribeSessions { get { return _proxyCurrentSubscribeSessions; } }
        public int ProxyPollingRequests { get { return _proxyPollingRequests; } }
        public int ProxyUnsolicitedNotifySendOk { get { return _proxyUnsolicitedNotifySendOk; } }
        public int ProxyUnsolicitedNotifySendFail { get { return _proxyUnsolicitedNotifySendFail; } }
        public int ProxyUnsolicitedNotifySendSkip { get { return _proxyUnsolicitedNotifySendSkip; } }

        public int ProxyRedirectToOwner { get { return _proxyRedirectToOwner; } }
        public int ProxyRedirectFail { get { return _proxyRedirectFail; } }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test under s_syncRoot keeps two threads that both saw null from each creating
        /// their own instance.
        /// </summary>
        public static UserMwiCounters Total
        {
            get
            {
                if (s_total == null)
                {
                    lock (s_syncRoot)
                    {
                        if (s_total == null)
                        {
                            s_total = new UserMwiCounters();
                        }
                    }
                }

                return s_total;
            }
        }
    }
}
