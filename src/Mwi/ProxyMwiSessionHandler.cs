/*
 * Handles one incoming message-summary SUBSCRIBE for a user and keeps that subscriber up to date.
 * Start accepts the request, and the current cached state goes either in the 200 response body or
 * in a NOTIFY sent once the accept completes. For non-polling subscriptions the handler also hooks
 * the session's state and refresh events and the user's ExchMwiReceived event, so each later
 * update becomes an in-dialog NOTIFY until the Terminated state unhooks everything. Every step
 * updates both the user's UserMwiCounters and the shared UserMwiCounters.Total, and
 * _lastSentExchMwi lets repeated identical states be dropped.
 */
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Internal.Signaling;
using Microsoft.Rtc.Signaling;
using NLog;
using System;
using System.Net.Mime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TorroVo.Config;
using TorroVo.LyncPlatform;

namespace TorroVo.Mwi
{
    /// <summary>
    /// Handles a proxy SUBSCRIBE/NOTIFY MWI session for a user on behalf of the local proxy.
    /// This class also 'watches' for local incoming MWI and send such to the subscribe session.
    /// </summary>
    class ProxyMwiSessionHandler
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One content type is shared by every body this class sets, both in accept responses and
        /// in NOTIFY requests.
        /// </summary>
        private static readonly ContentType s_MwiContentType = new ContentType(ExchMwi.MwiContentTypeName);

        private readonly LyncUser _lyncUser;
        private readonly SubscriptionSessionReceivedEventArgs _subscriptionSessionReceivedEventArgs;
        private readonly UserMwiCounters _userMwiCounters;
        /// <summary>
        /// Built in the constructor from the SUBSCRIBE From URI as scheme plus user@host, for
        /// example "sip:user@host", and written into every notification body as the Message-Account
        /// value.
        /// </summary>
        private readonly string _accountName;
        /// <summary>
        /// Set at construction and reset on each refresh; exposed only through LastUpdate.
        /// </summary>
        private DateTime _lastUpdate;

        // Used for supressing redundant notifications (see AppConfig.ignoreRedundantExchMwi property)
        private ExchMwi _lastSentExchMwi;

        public LyncUser LyncUser { get { return _lyncUser; } }
        public SubscriptionSessionReceivedEventArgs SubscriptionSessionReceivedEventArgs { get { return _subscriptionSessionReceivedEventArgs; } }
        public DateTime LastUpdate { get { return _lastUpdate; } }


        public ProxyMwiSessionHandler(LyncUser lyncUser, SubscriptionSessionReceivedEventArgs subscriptionSessionReceivedEventArgs)
        {
            _lyncUser = lyncUser;
            _subscriptionSessionReceivedEventArgs = subscriptionSessionReceivedEventArgs;
            _userMwiCounters = lyncUser.UserMwiCounters;
            _lastUpdate = DateTime.Now;

            var sipUri = new SipUriParser(_subscriptionSessionReceivedEventArgs.RequestData.FromHeader.Uri);
            _accountName = sipUri.Scheme + ":" + sipUri.UserAtHost;
        }


        public void Start()
        {
            var session = _subscriptionSessionReceivedEventArgs.Session;
            var isPollingRequest = _subscriptionSessionReceivedEventArgs.IsPollingRequest;

            // A polling request gets only the single response, so no events are hooked and no
            // later NOTIFY is ever sent for it.
            if (!isPollingRequest)
            {
                // Watch for subsequent MWI notifications from monitored user and
                // send to proxy subscriber
                RegisterEvents(session, on: true);
            }

            try
            {
                var subscriptionSessionAcceptOptions = GetSubscriptionSessionAcceptOptions(isPollingRequest);
                // The current-sessions count rises here, before the accept has completed; only the
                // Terminated branch of SessionStateChanged lowers it again, so a poll, which hooks
                // no events, is not counted.
                if (!isPollingRequest)
                {
                    _userMwiCounters._proxyCurrentSubscribeSessions++;
                    // Total is one instance shared by every handler, so its fields are changed
                    // through Interlocked, while per-user fields use plain increments.
                    Interlocked.Increment(ref UserMwiCounters.Total._proxyCurrentSubscribeSessions);
                }
                else
                {
                    _userMwiCounters._proxyPollingRequests++;
                    Interlocked.Increment(ref UserMwiCounters.Total._proxyPollingRequests);
                }

                // The callback runs asynchronously; exceptions from EndAccept or the send are
                // caught and logged inside it, while a synchronous BeginAccept failure is caught
                // by the outer catch.
                session.BeginAccept(subscriptionSessionAcceptOptions,
                    async (ar) =>
                {
                    try
                    {
                        session.EndAccept(ar);

                        // When the extension is enabled, or for any polling request,
                        // GetSubscriptionSessionAcceptOptions has already put the cached state in
                        // the response body, so no NOTIFY is needed here.
                        if (!isPollingRequest && !AppConfig.Instance.SystemConfig.notificationInSubscribeResponseSupported)
                        {
                            // Extension not supported, so must send in-dialog notify after SUBSCRIBE dialog was established...
                            if (_lyncUser.LastMwi != null)
                            {
                                if (session.State == IncomingSubscriptionSessionState.Established)
                                {
                                    await SendInDialogRfc3842MwiNotificationAsync(_lyncUser.LastMwi);
                                }
                                else
                                {
                                    // Since the session is not established yet, we send the MWI state in an ad-hoc out-of-subscribe-dialog NOTIFY request.
                                    _lyncUser.SendUnsolicitedRfc3842MwiNotify(_lyncUser.LastMwi);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, "MWI subscribe EndAccept/Send notification error");
                    }
                }, null);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "MWI subscribe BeginAccept error");
            }
        }

        /// <summary>
        /// Chooses the extension support and the optional body for an accept response;
        /// SessionRefreshReceived reuses it with false. For example, a polling request with no
        /// cached LastMwi gets Required support and the CSeq header but no body.
        /// </summary>
        private SubscriptionSessionAcceptOptions GetSubscriptionSessionAcceptOptions(bool isPollingRequest)
        {
            var subscriptionSessionAcceptOptions = new SubscriptionSessionAcceptOptions();

            if (isPollingRequest)
            {
                // Enable echoing MWI in response to this SUBSCRIBE.
                // This requires both the extension and setting a pidf+xml body in the response.
                subscriptionSessionAcceptOptions.NotificationInSubscribeResponseSupport = ExtensionFeatureSupport.Required;

                // Piggyback the current CSeq on the SUBSCRIBE response, making the polling client aware of any MWI updated that has happened since the client's last poll.
                // This is the way we let the Lync (proxy) server know that the client supports this extension.
                subscriptionSessionAcceptOptions.Headers.Add(new SignalingHeader("ms-piggyback-cseq", _subscriptionSessionReceivedEventArgs.RequestData.CSeq.ToString()));
            }
            else
            {
                // For ongoing subscriptions the configuration decides; with the extension
                // disabled, the state must instead follow as an in-dialog NOTIFY.
                subscriptionSessionAcceptOptions.NotificationInSubscribeResponseSupport = AppConfig.Instance.SystemConfig.notificationInSubscribeResponseSupported ? ExtensionFeatureSupport.Required : ExtensionFeatureSupport.Disabled;
            }

            // A body is attached only when a state is cached and the response may carry one, which
            // is when the extension is configured or the request is a poll.
            if (_lyncUser.LastMwi != null && (AppConfig.Instance.SystemConfig.notificationInSubscribeResponseSupported || isPollingRequest))
            {
                var expBody = _lyncUser.LastMwi.GetRfc3842MwiNotificationBody(_accountName);
                subscriptionSessionAcceptOptions.SetContent(s_MwiContentType, Encoding.UTF8.GetBytes(expBody));
            }

            return subscriptionSessionAcceptOptions;
        }

        /// <summary>
        /// Sends one state as an in-dialog NOTIFY. A null state only counts as a skip and returns.
        /// The sent flag makes the finally block count a failure whenever building or sending
        /// throws, and the exception still reaches the caller because there is no catch.
        /// </summary>
        private async Task SendInDialogRfc3842MwiNotificationAsync(ExchMwi exchMwi)
        {
            if (exchMwi == null)
            {
                _userMwiCounters._proxyNotifySkipNoExchMwi++;
                Interlocked.Increment(ref UserMwiCounters.Total._proxyNotifySkipNoExchMwi);

                log.Warn($"No MWI received yet for '{_lyncUser.SipUri}'. Skipping send to proxy");
                return;
            }

            var sent = false;

            try
            {
                var session = _subscriptionSessionReceivedEventArgs.Session;
                var body = exchMwi.GetRfc3842MwiNotificationBody(_accountName);

                // The docs for BeginSendNotification say:
                // "RemoveSubscriptionOnFailureDisabled allows the client side application to handle failures itself without automatically terminating the subscription."
                // But this doesn't seem to be the case - if we don't set RemoveSubscriptionOnFailureDisabled to "true" the subscription is terminated on Send failure :-(

                var options = new SubscriptionNotificationOptions { RemoveSubscriptionOnFailureDisabled = true };
                options.SetContent(s_MwiContentType, Encoding.UTF8.GetBytes(body));

                await session.SendNotificationAsync(options);

                _userMwiCounters._proxyNotifySendOk++;
                Interlocked.Increment(ref UserMwiCounters.Total._proxyNotifySendOk);

                // Recorded only after a successful send, so a failed attempt never causes a later
                // identical update to be discarded as redundant.
                _lastSentExchMwi = exchMwi;
                sent = true;
                log.Info($"Sent in-dialog MWI notification to '{_accountName}': MWI: {exchMwi.MessageWaiting}, UnreadVM: {exchMwi.UnreadVoiceMailCount}, ReadVM: {exchMwi.ReadVoiceMailCount}");
            }
            finally
            {
                if (!sent)
                {
                    _userMwiCounters._proxyNotifySendFail++;
                    Interlocked.Increment(ref UserMwiCounters.Total._proxyNotifySendFail);
                }
            }
        }

        /// <summary>
        /// Both branches touch the same three handlers. Detaching on termination stops the user's
        /// ExchMwiReceived event from holding this handler and sending on a dead session.
        /// </summary>
        private void RegisterEvents(IncomingSubscriptionSession session, bool on)
        {           
            if (on)
            {
                session.StateChanged += SessionStateChanged;
                session.RefreshReceived += SessionRefreshReceived;
                _lyncUser.ExchMwiReceived += LyncUserExchMwiReceived;
            }
            else
            {
                session.StateChanged -= SessionStateChanged;
                session.RefreshReceived -= SessionRefreshReceived;
                _lyncUser.ExchMwiReceived -= LyncUserExchMwiReceived;
            }
        }

        /// <summary>
        /// A refresh is accepted with the same non-polling options as the first SUBSCRIBE. When the
        /// extension is disabled, the cached state is then resent as a NOTIFY without the
        /// redundancy check, so the subscriber gets the state again on every refresh.
        /// </summary>
        private void SessionRefreshReceived(object sender, SubscriptionRefreshReceivedEventArgs e)
        {
            _lastUpdate = DateTime.Now;
            _userMwiCounters._proxySubscribeRefreshReceived++;
            Interlocked.Increment(ref UserMwiCounters.Total._proxySubscribeRefreshReceived);

            log.Info($"'{ _lyncUser.SipUri}' MWI session refresh received");

            try
            {
                var subscriptionSessionAcceptOptions = GetSubscriptionSessionAcceptOptions(false);

                e.BeginAccept(subscriptionSessionAcceptOptions, 
                    async (ar) =>
                {
                    try
                    {
                        e.EndAccept(ar);

                        // Make sure we send a MWI notification if one is cached...
                        if (!AppConfig.Instance.SystemConfig.notificationInSubscribeResponseSupported)
                        {
                            if (_lyncUser.LastMwi != null)
                            {
                                await SendInDialogRfc3842MwiNotificationAsync(_lyncUser.LastMwi);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, "MWI refresh EndAccept/send notification error"); 
                    }
                }, null);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "MWI refresh BeginAccept error");
            }
        }

        /// <summary>
        /// Terminated is the only state that lowers the session count and detaches events. Expired
        /// only counts and starts a termination, leaving the cleanup to the Terminated branch.
        /// </summary>
        private void SessionStateChanged(object sender, SubscriptionSessionStateChangedEventArgs e)
        {
            log.Info($"Subscribe session state '{e.PreviousState}' --> '{e.State}'");

            if (e.State == IncomingSubscriptionSessionState.Terminated)
            {
                _userMwiCounters._proxyCurrentSubscribeSessions--;
                Interlocked.Decrement(ref UserMwiCounters.Total._proxyCurrentSubscribeSessions);

                _userMwiCounters._proxySubscribeSessionTerminated++;
                Interlocked.Increment(ref UserMwiCounters.Total._proxySubscribeSessionTerminated);

                var session = (IncomingSubscriptionSession)sender;
                RegisterEvents(session, on: false);
            }
            else if (e.State == IncomingSubscriptionSessionState.Expired)
            {
                log.Warn($"Terminating '{_lyncUser.SipUri}' expired proxy MWI session");
                var session = (IncomingSubscriptionSession)sender;

                _userMwiCounters._proxySubscribeSessionExpired++;
                Interlocked.Increment(ref UserMwiCounters.Total._proxySubscribeSessionExpired);

                session.BeginTerminate(null, 
                    (ar) =>
                {
                    try
                    {
                        session.EndTerminate(ar);
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, "MWI expired session EndTerminate error");
                    }
                }, null);
            }
        }

        /// <summary>
        /// Both sides are typed ExchMwi, so == is the overloaded value comparison of user, flag and
        /// both counts. For example, a new 2 unread / 5 read state equal to the last sent one is
        /// dropped only when ignoreRedundantExchMwi is set.
        /// </summary>
        private void LyncUserExchMwiReceived(object sender, ExchMwiEventArgs e)
        {
            if (e.ExchMwi == _lastSentExchMwi && AppConfig.Instance.SystemConfig.ignoreRedundantExchMwi)
            {
                log.Info($"'{LyncUser.SipUri}' Ignoring redundant ExchMwi");

                _userMwiCounters._lyncRedundantMwiIgnored++;
                Interlocked.Increment(ref UserMwiCounters.Total._lyncRedundantMwiIgnored);
                return;
            }

            try
            {
                // The send is not awaited. Faults are logged in the continuation using the first
                // inner exception of the AggregateException, and cancellation is logged
                // separately.
                SendInDialogRfc3842MwiNotificationAsync(e.ExchMwi).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            log.Warn(t.Exception.InnerException, "Error sending MWI notification");
                        }
                        else if (t.IsCanceled)
                        {
                            log.Warn("Notification send was canceled");
                        }
                    });
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Error sending MWI notification");
            }
        }

        /// <summary>
        /// Static, so it is usable without a handler instance. Decline errors at either stage are
        /// logged and never thrown to the caller.
        /// </summary>
        public static void SafeDecline(IncomingSubscriptionSession session, int responseCode, string responseText)
        {
            try
            {
                session.BeginDecline(responseCode, new SubscriptionSessionDeclineOptions { ResponseText = responseText },
                    (ar) =>
                {
                    try
                    {
                        session.EndDecline(ar);
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, "Session.EndDecline error");
                    }
                }, null);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Session.BeginDecline error");
            }
        }
    }
}
