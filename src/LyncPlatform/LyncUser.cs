/*
 * Represents one locally registered user. StartAsync builds a UserEndpoint for the user's SIP URI,
 * establishes it and subscribes to its own presence, retrying on failure; UserEndpointStateChanged
 * runs the same loop again when an established endpoint terminates unexpectedly. Presence
 * notifications that carry an 'mwi' self category are parsed into ExchMwi and stored as LastMwi.
 * They are then raised through ExchMwiReceived or, when nothing is attached, sent as unsolicited
 * NOTIFY messages to the proxy destinations. Incoming audio/video calls are filtered by user agent
 * and bridged to the first proxy destination with a MediaRelayCall, and proxy MWI subscription
 * sessions are kept in a locked list capped at two. StartAsync must run first, since it sets
 * _proxyApplicationEndpoint and _userEndpoint, which the call and notify paths use.
 */
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;
using Microsoft.Rtc.Collaboration.Presence;
using Microsoft.Rtc.Internal.Signaling;
using Microsoft.Rtc.Signaling;
using NLog;
using System;
using System.Collections.Generic;
using System.Net.Mime;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TorroVo.Config;
using TorroVo.MediaRelay;
using TorroVo.Mwi;
using TorroVo.ProxyPlatform;
using TorroVo.Users;

namespace TorroVo.LyncPlatform
{
    internal class LyncUser : LyncUserBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Base delay between start attempts. StartAsync adds 0 to 29 random seconds, so each wait
        /// lasts 30 to 59 seconds.
        /// </summary>
        private static readonly TimeSpan RestartInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Up to 240 attempts. With 239 waits of 30 to 59 seconds each, the loop can keep retrying
        /// for roughly two to four hours before giving up.
        /// </summary>
        private const int RestartTries = 30 * 8;
        /// <summary>
        /// Cap on tracked non-polling MWI sessions. Adding a third session makes
        /// TrackProxyMwiSession terminate the session with the oldest LastUpdate.
        /// </summary>
        private const int MaxProxyMwiSessions = 2;

        /// <summary>
        /// Always true. StartAsync checks this flag on the entry currently stored in the user
        /// dictionary, so a non-local entry under the same URI stops the retry loop.
        /// </summary>
        public override bool IslocalUser => true;

        /// <summary>
        /// Raised for each parsed MWI notification. When no handler is attached, the notification
        /// is sent unsolicited to every proxy destination instead.
        /// </summary>
        public event EventHandler<ExchMwiEventArgs> ExchMwiReceived;

        private readonly LyncPlatform _lyncPlatform;
        /// <summary>
        /// Access goes through a lock on this list itself, in both TrackProxyMwiSession and
        /// MwiSubscribeSessionStateChanged.
        /// </summary>
        private readonly List<ProxyMwiSessionHandler> _proxyMwiSessionHandlers;
        /// <summary>
        /// Per-user counters. Each increment here is paired with an Interlocked increment of the
        /// matching field on the shared UserMwiCounters.Total.
        /// </summary>
        private readonly UserMwiCounters _userMwiCounters;
        /// <summary>
        /// Computed once at construction from the user's extensions. It is never empty: when there
        /// are no extensions, it holds the SIP URI itself.
        /// </summary>
        private readonly string[] _proxyDestinations;

        /// <summary>
        /// Replaced on every start attempt, so after a failed attempt or a termination it may still
        /// reference an endpoint that has already terminated.
        /// </summary>
        private UserEndpoint _userEndpoint;
        private string _errorMessage;
        /// <summary>
        /// Set only when a start succeeds. While it is null, EstablishDuration reports zero.
        /// </summary>
        private DateTime? _establishTime;
        private ProxyApplicationEndpoint _proxyApplicationEndpoint;
        /// <summary>
        /// True once a start attempt has succeeded. UserEndpointStateChanged restarts the user only
        /// when this flag is set.
        /// </summary>
        private bool _started;
        private ExchMwi _exchMwi;
        /// <summary>
        /// default(DateTime) means no MWI notification has arrived yet, and MwiUpdateDuration then
        /// reports zero.
        /// </summary>
        private DateTime _mwiUpdateTime;
        /// <summary>
        /// Registrar host and port from the last Registered event. An empty host means no
        /// Registered event has been handled yet, so the first one is treated as a plain
        /// registration rather than a move.
        /// </summary>
        private string _registerServer;
        private int _registerPort;
        /// <summary>
        /// Services state from the last Registered event. RegistrationStateChanged compares against
        /// it to decide whether to log.
        /// </summary>
        private ServiceState _userServicesState;

        public string[] ProxyDestination => _proxyDestinations;

        public string State => _userEndpoint?.State.ToString();
        public string ErrorMEssage => _errorMessage;
        public DateTime? EstablishTime => _establishTime;
        /// <summary>
        /// Time since the last successful start. For example, an endpoint established 330 seconds
        /// ago gives 00:05:30.
        /// </summary>
        public TimeSpan EstablishDuration => _establishTime != null ? DateTime.Now - (DateTime)_establishTime : TimeSpan.Zero;
        public string RegisterServer => _registerServer;
        public int RegisterPort => _registerPort;
        public string UserServicesState => _userServicesState.ToString();

        public LyncPlatform LyncPlatform => _lyncPlatform;
        public UserEndpoint UserEndpoint => _userEndpoint;
        public ExchMwi LastMwi => _exchMwi;
        public DateTime MwiUpdateTime => _mwiUpdateTime;
        public TimeSpan MwiUpdateDuration => _mwiUpdateTime != default(DateTime) ? DateTime.Now - _mwiUpdateTime : TimeSpan.Zero;
        public UserMwiCounters UserMwiCounters => _userMwiCounters;

        public LyncUser(LyncPlatform lyncPlatform, LyncUserFileEntry userFileEntry) : base(userFileEntry)
        {
            _lyncPlatform = lyncPlatform ?? throw new ArgumentNullException(nameof(lyncPlatform));
            _proxyMwiSessionHandlers = new List<ProxyMwiSessionHandler>();
            _userMwiCounters = new UserMwiCounters();
            // Must run after the base constructor, because it reads _sipUri and AllExtensions,
            // which the base sets.
            _proxyDestinations = GetProxyDestinations();
        }

        /// <summary>
        /// Tries to establish the endpoint up to RestartTries times, waiting between attempts, and
        /// throws ApplicationException if no attempt succeeds. UserEndpointStateChanged also calls
        /// it to restart the user.
        /// </summary>
        public async Task StartAsync()
        {
            // Cached here because the call and unsolicited-notify paths read it later, from event
            // handlers.
            _proxyApplicationEndpoint = _lyncPlatform.App.ProxyPlatform.ProxyApplicationEndpoint;

            // Cleared so that a termination event raised while attempts are still running does not
            // start a second, overlapping restart loop.
            _started = false;
            for(int i = 0; i < RestartTries; i++)
            {
                // Checked on retries only. The user must still be in the dictionary and still be
                // local; otherwise the loop breaks, _started stays false and the method throws
                // below.
                if (i > 0)
                {
                    if (!_lyncPlatform.LyncUsersDict.TryGetUser(_sipUri, out LyncUserBase u))
                    {
                        log.Warn($"User '{_sipUri}' aborting restart because user was deleted");
                        break;
                    }
                    if (!u.IslocalUser)
                    {
                        log.Warn($"User '{_sipUri}' aborting restart because user is not local");
                        break;
                    }

                    // Next(30) returns 0 to 29, so users restarting at the same moment retry at
                    // different times. For example, a value of 12 gives a 42-second wait.
                    TimeSpan extraInterval = TimeSpan.FromSeconds(new Random().Next(30));
                    TimeSpan restartInterval = RestartInterval + extraInterval;
                    log.Info($"User '{_sipUri}' waiting {restartInterval.TotalSeconds} seconds before retry");
                    await Task.Delay(restartInterval);
                }

                try
                {
                    UserEndpointSettings userEndpointSettings;
                    // A configured forceRegisterHost pins the registrar host and port. Otherwise
                    // the settings are built from the SIP URI alone.
                    string forceHost = AppConfig.Instance.SystemConfig.forceRegisterHost;
                    if (!string.IsNullOrEmpty(forceHost))
                    {
                        int forcePort = AppConfig.Instance.SystemConfig.forceRegisterPort;
                        log.Warn($"Forcing user '{_sipUri}' registration to '{forceHost}:{forcePort}'. Automatic discovery is disabled");
                        userEndpointSettings = new UserEndpointSettings(_sipUri, forceHost, forcePort);
                    }
                    else
                    {
                        userEndpointSettings = new UserEndpointSettings(_sipUri);
                    }

                    userEndpointSettings.AutomaticPresencePublicationEnabled = false;
                    _userEndpoint = new UserEndpoint(_lyncPlatform.CollaborationPlatform, userEndpointSettings);
                    // Handlers are attached before EstablishAsync, so state and registration
                    // changes during establishment are observed.
                    RegisterEvents(_userEndpoint, true);
                    log.Info($"Starting user '{_sipUri}'");
                    await _userEndpoint.EstablishAsync();
                    // This own-presence subscription is what delivers the 'mwi' self category that
                    // PresenceNotificationReceived reads.
                    await _userEndpoint.LocalOwnerPresence.SubscribeAsync();
                    _errorMessage = null;
                    _establishTime = DateTime.Now;
                    _started = true;
                    log.Info($"User '{_sipUri}' started successfully");
                    break;
                }
                catch (Exception ex)
                {
                    // Kept for the ErrorMEssage property. A later successful attempt clears it.
                    _errorMessage = ex.Message;
                    log.Warn($"Failed try #{i} to start UserEndpoint '{_sipUri}': '{ex.Message}'");
                    // Handlers are detached before TerminateAsync, so this termination does not
                    // reach UserEndpointStateChanged.
                    if (_userEndpoint != null)
                    {
                        RegisterEvents(_userEndpoint, false);
                        await _userEndpoint.TerminateAsync();
                    }
                }
            }
            // Reached either when all tries have failed or when the loop was aborted because the
            // user was deleted or is no longer local.
            if (!_started)
            {
                throw new ApplicationException($"Giving up on starting UserEndpoint '{_sipUri}' after {RestartTries} retries");
            }
        }

        /// <summary>
        /// Detaches handlers before terminating, so UserEndpointStateChanged never sees this
        /// termination and the user is not restarted. Terminate failures are only logged.
        /// </summary>
        public async Task StopAsync()
        {
            if (_userEndpoint != null)
            {
                RegisterEvents(_userEndpoint, false);
                try
                {
                    await _userEndpoint.TerminateAsync();
                    log.Info($"Terminated user '{_sipUri}'");
                }
                catch (Exception ex)
                {
                    log.Warn(ex, $"Failed to terminate user '{_sipUri}'");
                }
            }
        }

        /// <summary>
        /// Attaches or detaches the same five handlers. Both branches must stay in step, because
        /// every endpoint is wired on start and unwired on failure, stop or termination.
        /// </summary>
        private void RegisterEvents(UserEndpoint userEndpoint, bool on)
        {
            if (on)
            {
                userEndpoint.StateChanged += UserEndpointStateChanged;
                userEndpoint.RegisterForIncomingCall<AudioVideoCall>(AvCallReceived);
                userEndpoint.LocalOwnerPresence.PresenceNotificationReceived += PresenceNotificationReceived;
                userEndpoint.LocalOwnerPresence.SubscriptionStateChange += LocalOwnerPresenceSubscriptionStateChange;
                userEndpoint.InnerEndpoint.RegistrationStateChanged += RegistrationStateChanged;
            }
            else
            {
                userEndpoint.StateChanged -= UserEndpointStateChanged;
                userEndpoint.UnregisterForIncomingCall<AudioVideoCall>(AvCallReceived);
                userEndpoint.LocalOwnerPresence.PresenceNotificationReceived -= PresenceNotificationReceived;
                userEndpoint.LocalOwnerPresence.SubscriptionStateChange -= LocalOwnerPresenceSubscriptionStateChange;
                userEndpoint.InnerEndpoint.RegistrationStateChanged -= RegistrationStateChanged;
            }
        }

        /// <summary>
        /// For each 'mwi' self category, parses the data, records the update time and counters, and
        /// stores the result as LastMwi. It then passes the result to ExchMwiReceived subscribers
        /// or, when there are none, sends it unsolicited.
        /// </summary>
        private void PresenceNotificationReceived(object sender, LocalPresentityNotificationEventArgs e)
        {
            foreach (var p in e.SelfUsageCategories)
            {
                if (p.Name == "mwi")
                {
                    // A parse failure returns immediately, so any later categories in the same
                    // notification are not examined.
                    if (!ExchMwi.TryParse(p.Category.GetCategoryDataXml(), _sipUri, out ExchMwi exchMwi))
                    {
                        log.Warn("Failed to parse MWI category data XML");
                        return;
                    }
                    _mwiUpdateTime = DateTime.Now;
                    _userMwiCounters._lyncMwiNotifyReceived++;
                    Interlocked.Increment(ref UserMwiCounters.Total._lyncMwiNotifyReceived);
                    log.Info("New Exchange MWI: " + exchMwi);
                    _exchMwi = exchMwi;

                    // The handler is copied to a local, so an unsubscribe between the null check
                    // and the call cannot leave the call with null.
                    var handler = ExchMwiReceived;
                    if (handler != null)
                    {
                        handler(this, new ExchMwiEventArgs(exchMwi));
                    }
                    else
                    {
                        SendUnsolicitedRfc3842MwiNotify(exchMwi);
                        _userMwiCounters._lyncMwiNotifyNoProxySubscriber++;
                        Interlocked.Increment(ref UserMwiCounters.Total._lyncMwiNotifyNoProxySubscriber);
                    }
                }
            }
        }

        private void LocalOwnerPresenceSubscriptionStateChange(object sender, PresenceSubscriptionStateChangedEventArgs e) => log.Info($"'{SipUri}' Presence subscription state changed '{e.PreviousState}' --> '{e.State}'");

        /// <summary>
        /// Logs registration changes. On each Registered event it compares the registrar with the
        /// previous one and, on a move while user services are Active, renews the presence
        /// subscription.
        /// </summary>
        private void RegistrationStateChanged(object sender, RegistrationStateChangedEventArgs e)
        {
            // Logs only when the registration state or the services state differs, so repeated
            // identical events produce no log entry.
            if (e.PreviousState != e.State || e.UserServicesState != _userServicesState)
            {
                log.Info($"'{SipUri}' Registration state changed '{e.PreviousState}' --> '{e.State}' ({e.Reason}). UserServicesState: {e.UserServicesState}");
            }
            if (e.State == RegistrationState.Registered)
            {
                var s = (SipEndpoint)sender;
                // Only a host change after a known previous host counts as a move. A port-only
                // change or the first registration goes to the informational branch below.
                if (!String.IsNullOrEmpty(_registerServer) && _registerServer != s.Server)
                {
                    log.Warn($"'{SipUri}' changed registration '{_registerServer}:{_registerPort}' --> '{s.Server}:{s.ServerPort}'");
                    if (e.UserServicesState == ServiceState.Active)
                    {
                        try
                        {
                            // Started without awaiting; the continuation only logs the outcome.
                            ResubscribeToPresence().ContinueWith(t =>
                            {
                                if (t.Exception != null)
                                    log.Warn(t.Exception, $"'{SipUri}' ResubscribeToPresence error");
                                else if (t.IsCanceled)
                                    log.Warn($"'{SipUri}' ResubscribeToPresence canceled");
                                else
                                    log.Info($"'{SipUri}' ResubscribeToPresence success");
                            });
                        }
                        catch (Exception ex)
                        {
                            log.Warn(ex, $"'{SipUri}' ResubscribeToPresence start error");
                        }
                    }
                }
                else if (s.Server != _registerServer || s.ServerPort != _registerPort)
                {
                    log.Info($"'{SipUri}' is currently registered to '{s.Server}:{s.ServerPort}'");
                }
                // Recorded after the comparison, so the next Registered event is compared against
                // this registrar.
                _registerServer = s.Server;
                _registerPort = s.ServerPort;
                _userServicesState = e.UserServicesState;
            }
        }

        /// <summary>
        /// Unsubscribes from the user's own presence and then subscribes again, awaiting each step
        /// in turn.
        /// </summary>
        private async Task ResubscribeToPresence()
        {
            log.Info($"'{SipUri}' ResubscribeToPresence: unsubscribing...");
            await _userEndpoint.LocalOwnerPresence.UnsubscribeAsync();
            log.Info($"'{SipUri}' ResubscribeToPresence: unsubscribed. Re-Subscribing...");
            await _userEndpoint.LocalOwnerPresence.SubscribeAsync();
            log.Info($"'{SipUri}' ResubscribeToPresence: Re-Subscribed");
        }

        /// <summary>
        /// Filters incoming audio/video calls by user agent. Accepted calls are bridged to the
        /// first proxy destination through a MediaRelayCall in the LyncToProxy direction.
        /// </summary>
        private void AvCallReceived(object sender, CallReceivedEventArgs<AudioVideoCall> e)
        {
            string remoteParticipantUri = e.RemoteParticipant.Uri;
            string requestToUri = e.RequestData.ToHeader.Uri;
            log.Info($"'{_sipUri}': incoming call '{remoteParticipantUri}' --> '{requestToUri}'");

            string uaRegexAcceptFrom = AppConfig.Instance.SystemConfig.uaRegexAcceptFrom;
            string ua = e.RequestData.UserAgent;
            bool accept = false;
            // With a regex configured, a call is accepted when its User-Agent is empty or matches
            // the regex; with no regex, every call is accepted. For example, '^Abc' accepts
            // 'Abc/1.0' and a missing user agent, but declines 'Xyz/2.0'.
            if (!string.IsNullOrEmpty(uaRegexAcceptFrom))
            {
                if (string.IsNullOrEmpty(ua) || Regex.IsMatch(ua, uaRegexAcceptFrom))
                {
                    accept = true;
                }
            }
            else
            {
                accept = true;
            }
            if (!accept)
            {
                try
                {
                    log.Info($"'{_sipUri}' declining incoming call due to UA mismatch: '{ua}'");
                    // Declined with the configured uaDeclineCode. An error while declining is only
                    // logged.
                    e.Call.Decline(new CallDeclineOptions(AppConfig.Instance.SystemConfig.uaDeclineCode));
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Failed to decline incoming call");
                }
                return;
            }

            log.Info($"'{_sipUri}' accepting incoming call due to UA match: '{ua}'");

            try
            {
                BackToBackCallSettings lyncBackToBackCallSettings = new BackToBackCallSettings(e.Call);
                // The proxy leg impersonates the caller's URI, phone URI and display name.
                var proxyCall = _proxyApplicationEndpoint.GetNewImpersonatedCall(e.RemoteParticipant.Uri, e.RemoteParticipant.PhoneUri, e.RemoteParticipant.DisplayName);
                // Only the first destination is dialled. _proxyDestinations is never empty, so
                // index 0 always exists.
                string proxyDestination = _proxyDestinations[0];
                if (_proxyDestinations.Length > 1)
                {
                    log.Warn($"Call only first extension '{proxyDestination}' of user '{_sipUri}'. No forking");
                }
                BackToBackCallSettings proxyBackToBackCallSettings = new BackToBackCallSettings(proxyCall, proxyDestination);
                MediaRelayCall mediaRelayCall = new MediaRelayCall(lyncBackToBackCallSettings, proxyBackToBackCallSettings, MediaRelayCallDirection.LyncToProxy);
                // Not awaited; the continuation only logs the outcome.
                mediaRelayCall.EstablishAsync().ContinueWith(t =>
                {
                    if (t.Exception != null)
                        log.Warn(t.Exception, "mediaRelayCall error");
                    else if (t.IsCanceled)
                        log.Warn("mediaRelayCall was canceled");
                    else
                        log.Info("mediaRelayCall success!");
                });
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Incoming call error");
                // If setting up the bridge throws, the incoming call is terminated asynchronously.
                e.Call.BeginTerminate(ar => e.Call.EndTerminate(ar), null);
            }
        }

        /// <summary>
        /// Builds one destination per extension by putting the extension in the user part of
        /// _sipUri and setting the user parameter to 'phone'. For example, extension '1234' gives a
        /// URI with user part '1234' and user=phone.
        /// </summary>
        private string[] GetProxyDestinations()
        {
            string[] extensions = AllExtensions;
            // With no extensions, the user's own SIP URI is the only destination.
            if (extensions.Length == 0)
            {
                return new[] { _sipUri };
            }
            List<string> proxyDestinations = new List<string>();
            var uriParser = new SipUriParser(_sipUri);
            foreach (string extension in extensions)
            {
                uriParser.User = extension;
                uriParser.UserParameter = "phone";
                string proxyDest = uriParser.ToString();
                log.Info($"Setting proxy destination '{proxyDest}' for user '{_sipUri}'");
                proxyDestinations.Add(proxyDest);
            }
            return proxyDestinations.ToArray();
        }

        /// <summary>
        /// On termination, detaches the handlers and then restarts the user through StartAsync when
        /// needed.
        /// </summary>
        private void UserEndpointStateChanged(object sender, LocalEndpointStateChangedEventArgs e)
        {
            log.Info($"'{_sipUri}' state changed '{e.PreviousState}' --> '{e.State}' ({e.Reason})");
            if (e.State == LocalEndpointState.Terminated)
            {
                var userEndpoint = (UserEndpoint)sender;
                RegisterEvents(userEndpoint, false);
                // _started separates an unexpected drop of an established endpoint from a failed
                // attempt, and Stopping prevents restarts during platform shutdown.
                if (_started && _lyncPlatform.Stopping == false)
                {
                    log.Warn($"Unexpected termination of user '{_sipUri}'. Trying to restart");
                    try
                    {
                        // Restarted without awaiting. The continuation logs the inner exception,
                        // such as the ApplicationException thrown once all tries are used.
                        StartAsync().ContinueWith(t =>
                        {
                            if (t.Exception != null)
                                log.Warn(t.Exception.InnerException, $"Failed to restart user '{_sipUri}'");
                            else if (t.IsCanceled)
                                log.Warn($"Failed to restart user '{_sipUri}' - task canceled");
                            else
                                log.Info($"Successful restart of user '{_sipUri}'");
                        });
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, $"Failed to restart user '{_sipUri}'");
                    }
                }
            }
        }

        /// <summary>
        /// Tracks a non-polling MWI session and, once there are more than two, terminates the one
        /// with the oldest LastUpdate. For example, with sessions updated at t=5 and t=9 and a new
        /// one at t=12, the t=5 session is unhooked, removed and terminated.
        /// </summary>
        public void TrackProxyMwiSession(ProxyMwiSessionHandler proxyMwiSessionHandler)
        {
            // Polling requests are ignored and never enter the list.
            if (proxyMwiSessionHandler.SubscriptionSessionReceivedEventArgs.IsPollingRequest)
                return;

            lock (_proxyMwiSessionHandlers)
            {
                proxyMwiSessionHandler.SubscriptionSessionReceivedEventArgs.Session.StateChanged += MwiSubscribeSessionStateChanged;
                _proxyMwiSessionHandlers.Add(proxyMwiSessionHandler);
                log.Info($"User '{_sipUri}' new MWI subscription session. Total sessions: {_proxyMwiSessionHandlers.Count}");
                if (_proxyMwiSessionHandlers.Count > MaxProxyMwiSessions)
                {
                    log.Warn($"User '{_sipUri}' too many MWI subscribe sessions. Terminating least updated");
                    // The search starts from the new handler and uses strict <, so on equal times,
                    // or when the new handler is the oldest, the new handler itself is dropped.
                    DateTime lastUpdate = proxyMwiSessionHandler.LastUpdate;
                    ProxyMwiSessionHandler oldestProxyMwiSessionHandler = proxyMwiSessionHandler;
                    foreach (var s in _proxyMwiSessionHandlers)
                    {
                        if (s.LastUpdate < lastUpdate)
                        {
                            oldestProxyMwiSessionHandler = s;
                            lastUpdate = s.LastUpdate;
                        }
                    }
                    // Unhooked before termination, so its Terminated event does not try to remove
                    // it again and log an unexpected count.
                    oldestProxyMwiSessionHandler.SubscriptionSessionReceivedEventArgs.Session.StateChanged -= MwiSubscribeSessionStateChanged;
                    _proxyMwiSessionHandlers.Remove(oldestProxyMwiSessionHandler);
                    var session = oldestProxyMwiSessionHandler.SubscriptionSessionReceivedEventArgs.Session;
                    session.BeginTerminate(null,
                        ar => { session.EndTerminate(ar); },
                        null);
                }
            }
        }

        /// <summary>
        /// When a session terminates, removes the handler holding that session, matched by
        /// reference. Any removed count other than one is logged.
        /// </summary>
        private void MwiSubscribeSessionStateChanged(object sender, SubscriptionSessionStateChangedEventArgs e)
        {
            if (e.State == IncomingSubscriptionSessionState.Terminated)
            {
                var session = (IncomingSubscriptionSession)sender;
                session.StateChanged -= MwiSubscribeSessionStateChanged;
                lock (_proxyMwiSessionHandlers)
                {
                    int n = _proxyMwiSessionHandlers.RemoveAll(s => ReferenceEquals(s.SubscriptionSessionReceivedEventArgs.Session,session));
                    if (n != 1)
                        log.Warn($"Unexpected ({n}) terminated subscribe sessions removed");
                }
            }
        }

        /// <summary>
        /// Sends the MWI as an unsolicited NOTIFY to each proxy destination from the proxy
        /// application endpoint, using the user's display name as the local identity. Nothing is
        /// sent while outboundHost still equals DefaultShouldChangeOutboundHost.
        /// </summary>
        public void SendUnsolicitedRfc3842MwiNotify(ExchMwi exchMwi)
        {
            try
            {
                // Counted as a skip, not as a failure.
                if (AppConfig.Instance.SystemConfig.outboundHost == SystemConfig.DefaultShouldChangeOutboundHost)
                {
                    _userMwiCounters._proxyUnsolicitedNotifySendSkip++;
                    Interlocked.Increment(ref UserMwiCounters.Total._proxyUnsolicitedNotifySendSkip);
                    log.Warn("Not sending unsolicited MWI. Please configure outboundHost");
                    return;
                }

                foreach (var proxyDest in _proxyDestinations)
                {
                    // The body is built separately for each destination, because
                    // GetRfc3842MwiNotificationBody takes the destination as input.
                    var body = exchMwi.GetRfc3842MwiNotificationBody(proxyDest);

                    SendMessageOptions options = new SendMessageOptions();
                    options.ContentDescription = new ContentDescription(new ContentType(ExchMwi.MwiContentTypeName), body);
                    options.Headers.Add(new SignalingHeader("Event", ExchMwi.MwiEventPackageName));

                    options.SetLocalIdentity(proxyDest, _userEndpoint.OwnerDisplayName);
                    var proxyRealTimeEndpoint = _proxyApplicationEndpoint.ApplicationEndpoint.InnerEndpoint;
                    // Each send completes on its own callback, which counts the success or
                    // failure. With two destinations, one send can succeed while the other fails.
                    proxyRealTimeEndpoint.BeginSendMessage(MessageType.Notify, new RealTimeAddress(proxyDest), options,
                        ar =>
                        {
                            try
                            {
                                proxyRealTimeEndpoint.EndSendMessage(ar);
                                _userMwiCounters._proxyUnsolicitedNotifySendOk++;
                                Interlocked.Increment(ref UserMwiCounters.Total._proxyUnsolicitedNotifySendOk);
                                log.Info($"Sent unsolicited MWI notification to '{proxyDest}'");
                            }
                            catch (ConnectionFailureException ex)
                            {
                                // For connection failures, only the inner message is logged, or
                                // the exception's own message when there is no inner exception.
                                var inner = ex.InnerException != null ? ex.InnerException : ex;
                                log.Warn($"Unsolicited MWI end send error: '{inner.Message}'");
                                _userMwiCounters._proxyUnsolicitedNotifySendFail++;
                                Interlocked.Increment(ref UserMwiCounters.Total._proxyUnsolicitedNotifySendFail);
                            }
                            catch (Exception ex)
                            {
                                log.Warn(ex, "Unsolicited MWI end send error");
                                _userMwiCounters._proxyUnsolicitedNotifySendFail++;
                                Interlocked.Increment(ref UserMwiCounters.Total._proxyUnsolicitedNotifySendFail);
                            }
                        },
                        null);
                }
            }
            catch (Exception ex)
            {
                // Catches errors raised before a send starts, such as while building a body. Sends
                // already started for earlier destinations carry on.
                log.Warn(ex, "Unsolicited MWI start send error");
                _userMwiCounters._proxyUnsolicitedNotifySendFail++;
                Interlocked.Increment(ref UserMwiCounters.Total._proxyUnsolicitedNotifySendFail);
            }
        }
    }
}
