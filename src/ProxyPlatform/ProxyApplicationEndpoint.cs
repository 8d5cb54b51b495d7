/*
 * Runs a default-routing SIP application endpoint that takes incoming audio/video calls and MWI
 * subscriptions and passes them on toward Lync. StartAsync stores the Lync platform, registers
 * handlers and then establishes the endpoint, so no handler runs before that platform is set. A
 * new incoming call has its destination translated and is then forwarded to an HA owner, declined,
 * or bridged through a MediaRelayCall to an outgoing Lync call. A replacing call reuses the
 * pending back leg of the relay it replaces. MWI subscriptions from local users are handed to a
 * session handler, remote HA users get a 303 redirect, and unknown users get 404, while unexpected
 * non-NOTIFY messages get 503.
 */
using System;
using System.Collections.Generic;
using System.Net.Mime;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;
using Microsoft.Rtc.Internal.Signaling;
using Microsoft.Rtc.Signaling;
using NLog;
using TorroVo.MediaRelay;
using TorroVo.Mwi;
using TorroVo.LyncPlatform;
using TorroVo.Config;

namespace TorroVo.ProxyPlatform
{
    internal class ProxyApplicationEndpoint
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the collaboration platform used to build the endpoint and, at start, the Lync
        /// platform.
        /// </summary>
        private readonly ProxyPlatform _proxyPlatform;
        private readonly ApplicationEndpoint _applicationEndpoint;
        /// <summary>
        /// Null until StartAsync; every handler below dereferences it.
        /// </summary>
        private LyncPlatform.LyncPlatform _lyncPlatform;

        public ApplicationEndpoint ApplicationEndpoint
        {
            get { return _applicationEndpoint; }
        }

        public ProxyApplicationEndpoint(ProxyPlatform proxyPlatform)
        {
            _proxyPlatform = proxyPlatform;
            ApplicationEndpointSettings settings = new ApplicationEndpointSettings("sip:proxy@proxy.local");
            // As the default routing endpoint it receives requests that no other endpoint on the
            // platform claims.
            settings.IsDefaultRoutingEndpoint = true;
            settings.ProvisioningDataQueryDisabled = true;
            settings.PublishingQoeMetricsDisabled = true;
            _applicationEndpoint = new ApplicationEndpoint(proxyPlatform.CollaborationPlatform, settings);
        }

        public async System.Threading.Tasks.Task StartAsync()
        {
            // Assigned before the handlers are registered so that no callback sees a null
            // platform.
            _lyncPlatform = _proxyPlatform.App.LyncPlatform;
            RegisterEvents(true);
            // Handlers are in place before the endpoint is established, so no early call or
            // subscription goes unhandled.
            await _applicationEndpoint.EstablishAsync();
        }

        public async System.Threading.Tasks.Task StopAsync()
        {
            // Handlers are removed before termination so that no new requests are processed while
            // the endpoint shuts down.
            RegisterEvents(false);
            await _applicationEndpoint.TerminateAsync();
        }

        private void RegisterEvents(bool on)
        {
            if (on)
            {
				_applicationEndpoint.RegisterForIncomingCall<AudioVideoCall>(ProxyIncomingCallReceived);

                // Subscriptions are accepted only for the MWI event package with its one content
                // type.
                _applicationEndpoint.InnerEndpoint.RegisterForSubscriptionSession(ExchMwi.MwiEventPackageName, new[] {new ContentType(ExchMwi.MwiContentTypeName)}, MwiSubscribeSessionReceived);
                // Decline unexpected messages (MESSAGE etc.)
                _applicationEndpoint.InnerEndpoint.MessageReceived += MessageReceived;
            }
            else
            {
				_applicationEndpoint.UnregisterForIncomingCall<AudioVideoCall>(ProxyIncomingCallReceived);

                _applicationEndpoint.InnerEndpoint.UnregisterForSubscriptionSession(ExchMwi.MwiEventPackageName);
                _applicationEndpoint.InnerEndpoint.MessageReceived -= MessageReceived;
            }
        }

        private void MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (e.MessageType == MessageType.Notify)
            {
                // MWI subscribes are handled automatically
                return;
            }

            // Reached for every message type other than NOTIFY.
            log.Warn($"Declining unexpected message received '{e.MessageType}': '{e.RequestData.FromHeader.Uri}' --> '{e.RequestData.ToHeader.Uri}'");
            try
            {
                // The automatic response is turned off so that the explicit 503 is the only reply;
                // if sending fails, the error is only logged.
                e.DisableAutomaticResponse = true;
                e.SendResponse(503);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to decline unexpected message");
            }
        }

        /// <summary>
        /// Builds an unestablished call on this endpoint that presents the given SIP URI, phone URI
        /// and display name; the flow handler sets media encryption once the call's flow is
        /// created.
        /// </summary>
        public AudioVideoCall GetNewImpersonatedCall(string sipUri, string phoneUri, string displayName)
        {
            var conversation = new Conversation(_applicationEndpoint);
            conversation.Impersonate(sipUri, phoneUri, displayName);
            var impersonatedCall = new AudioVideoCall(conversation);
            impersonatedCall.AudioVideoFlowConfigurationRequested += AudioVideoFlowConfigurationRequested;
            return impersonatedCall;
        }

        private static void AudioVideoFlowConfigurationRequested(object sender, AudioVideoFlowConfigurationRequestedEventArgs e)
        {
            ((AudioVideoCall) sender).AudioVideoFlowConfigurationRequested -= AudioVideoFlowConfigurationRequested;
            var template = new AudioVideoFlowTemplate(e.Flow);
            // Supported allows either encrypted or unencrypted media to be negotiated.
            template.EncryptionPolicy = MediaEncryption.Supported;
            e.Flow.Initialize(template);
        }

        private void ProxyIncomingCallReceived(object sender, CallReceivedEventArgs<AudioVideoCall> e)
        {
            string fromUri = e.RequestData.FromHeader.Uri;
            string toUri = e.RequestData.ToHeader.Uri;
            log.Info("Proxy incoming call '" + fromUri + "' --> '" + toUri + "'");
            e.RingBackDisabled = true;
            try
            {
                LyncUserBase fromUser;
                // The result is ignored: fromUser stays null for unresolved callers, and
                // fromLocalUser is null unless the resolved user is a LyncUser.
                _lyncPlatform.TryResolveLyncUser(fromUri, out fromUser);
                LyncUser fromLocalUser = fromUser as LyncUser;

                // The incoming call is the front leg of the relay.
                var frontCallSettings = new BackToBackCallSettings(e.Call);
                BackToBackCallSettings backCallSettings;

                if (e.CallToBeReplaced == null)
                {
                    // Anonymous new call

                    // Translate anonymous caller
                    string newToUri;
                    IEnumerable<SignalingHeader> diversionHeaders;
                    string userHaOwnerRedirectUri;
                    // Besides the new destination, translation may return diversion headers and an
                    // HA owner URI to redirect to.
                    if (!_lyncPlatform.TryTranslateNumber(fromUser, toUri, out newToUri, out diversionHeaders, out userHaOwnerRedirectUri))
                    {
                        log.Warn("Declining proxy incoming call because destination '" + toUri + "' cannot be translated");
                        e.Call.Decline(new CallDeclineOptions()
                        {
                            ResponseCode = 404,
                            ResponseText = "Destination number not found",
                        });
                        return;
                    }

                    // Redirect to HA user's owner?
                    if (!string.IsNullOrEmpty(userHaOwnerRedirectUri))
                    {
                        log.Info("Redirecting call to user HA owner '" + userHaOwnerRedirectUri + "'");
                        // The call is forwarded to the owner, and no relay is built on this path.
                        e.Call.Forward(userHaOwnerRedirectUri);
                        return;
                    }

                    string sipUri = fromUser != null ? fromUser.SipUri : TranslateAnonymousCallerSipUri(fromUri);
                    // Null for callers who are not local users.
                    string phoneNumber = fromLocalUser?.UserEndpoint.OwnerPhoneUri;
                    string displayName = fromLocalUser != null ? fromLocalUser.UserEndpoint.OwnerDisplayName : e.RequestData.FromHeader.DisplayName;

                    // Construct the final call to Lync
                    AudioVideoCall toExchangeCall;
                    // The caller's own user endpoint is used only for local users, and only when
                    // the configuration flag is set.
                    if (fromLocalUser != null && AppConfig.Instance.SystemConfig.useOutcallUserEndpoint)
                    {
                        // Use user endpoint
                        toExchangeCall = new AudioVideoCall(new Conversation(fromLocalUser.UserEndpoint));
                        log.Info("Using UserEndpoint for outgoing call");
                    }
                    else
                    {
                        // Impersonate the trusted application endpoint and proxy call
                        toExchangeCall = _lyncPlatform.GetImpersonatedTrustedApplicationEndpointCall(sipUri, phoneNumber, displayName);
                        log.Info("Using impersonated ApplicationEndpoint for outgoing call");
                    }
                    backCallSettings = new BackToBackCallSettings(toExchangeCall, newToUri);

                    if (diversionHeaders != null)
                    {
                        // Options may be absent on new settings, so they are created before the
                        // diversion headers are appended.
                        if (backCallSettings.CallEstablishOptions == null)
                        {
                            backCallSettings.CallEstablishOptions = new CallEstablishOptions();
                        }

                        backCallSettings.CallEstablishOptions.Headers.AddRange(diversionHeaders);
                    }

                    // Constructed with both the front call and the outgoing Lync call; the
                    // reference is not kept here.
                    new IncomingCallImpersonation(e.Call, toExchangeCall);
                }
                else
                {
                    // CallToBeReplaced

                    if (fromLocalUser != null)
                    {
                        log.Info("Received incoming call with CallToBeReplaced from user '" + fromLocalUser.SipUri + "'");
                    }
                    else
                    {
                        log.Info("Received incoming call with CallToBeReplaced from non-user'" + e.RequestData.FromHeader.Uri + "'");
                    }

                    // The call being replaced carries its MediaRelayCall as application context,
                    // and that relay's pending outgoing call becomes this relay's back leg instead
                    // of a new call.
                    var mediaRelayCall = e.CallToBeReplaced.ApplicationContext as MediaRelayCall;
                    if (mediaRelayCall == null || mediaRelayCall.CallToEstablish == null)
                    {
                        throw new InvalidOperationException("Received call to replace but cannot get CallToEstablish");
                    }
                    var toExchangeCall = mediaRelayCall.CallToEstablish;

                    // Only application-endpoint conversations are re-impersonated as the new
                    // caller; user-endpoint conversations keep their own identity.
                    if (toExchangeCall.Conversation.Endpoint is ApplicationEndpoint)
                    {
                        if (fromLocalUser != null)
                        {
                            toExchangeCall.Conversation.Impersonate(fromLocalUser.UserEndpoint.OwnerUri, fromLocalUser.UserEndpoint.OwnerPhoneUri, fromLocalUser.UserEndpoint.OwnerDisplayName);
                        }
                        else
                        {
                            // A non-user caller is presented with the translated SIP URI, the
                            // remote participant's phone URI when there is one, and the From
                            // display name.
                            toExchangeCall.Conversation.Impersonate(
                                TranslateAnonymousCallerSipUri(fromUri),
                                e.RemoteParticipant?.PhoneUri,
                                e.RequestData.FromHeader.DisplayName);
                        }
                    }

                    // Unlike the new-call branch, no destination URI is passed here.
                    backCallSettings = new BackToBackCallSettings(toExchangeCall);
                }

                // Relay media in-between
                var relayCall = new MediaRelayCall(frontCallSettings, backCallSettings, MediaRelayCallDirection.ProxyToLync);
                // Establishment is not awaited; the handler returns at once, and the continuation
                // only logs the outcome.
                relayCall.EstablishAsync().ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        log.Warn(t.Exception, "incoming proxy mediaRelayCall error");
                    }
                    else if (t.IsCanceled)
                    {
                        log.Warn("incoming proxy mediaRelayCall was canceled");
                    }
                    else
                    {
                        log.Info("incoming proxy mediaRelayCall success!");
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure above, including a missing CallToEstablish, ends the incoming call
                // asynchronously.
                log.Warn(ex, "Error handling incoming proxy call");
                e.Call.BeginTerminate(ar =>
                {
                    e.Call.EndTerminate(ar);
                }, null);
            }
        }

        /// <summary>
        /// Matches an optional leading +, then one or more digits, * or #, then an optional ;ext=
        /// with digits. For example, +15551234;ext=12 matches and alice does not.
        /// </summary>
        public static Regex RePhoneKeys = new Regex(@"^\+?[0-9\*#]+(;ext=\d+)?$", RegexOptions.Compiled);

        /// <summary>
        /// Rewrites a caller URI that cannot be resolved to a Lync user so that the relay can use
        /// it, and returns the rewritten string.
        /// </summary>
        private string TranslateAnonymousCallerSipUri(string sipUri)
        {
            var uriParser = new SipUriParser(sipUri);
            // An IP or other non-DNS host is replaced by the configured default SIP domain, or by
            // the trusted endpoint's default domain when none is configured.
            if (uriParser.HostNameType != UriHostNameType.Dns)
            {
                // Domain must be resolvable for MediaRelay to work properly, so rule out IP addresses
                string domain = AppConfig.Instance.SystemConfig.sipDefaultDomain;
                if (string.IsNullOrEmpty(domain))
                {
                    uriParser.Host = _lyncPlatform.TrustedApplicationEndpoint.DefaultDomain;
                }
                else
                {
                    uriParser.Host = domain;
                }
            }

            // A user part that looks like a dialable number is marked with user=phone.
            if (RePhoneKeys.IsMatch(uriParser.User))
            {
                uriParser.UserParameter = "phone";
            }

            string translatedSipUri = uriParser.ToString();
            log.Info($"Translating '{sipUri}' --> '{translatedSipUri}'");
            return translatedSipUri;
        }

        private void MwiSubscribeSessionReceived(object sender, SubscriptionSessionReceivedEventArgs e)
        {
            try
            {
                // Only scheme and user@host are kept, so any URI parameters are dropped before the
                // lookup.
                var clear = new SipUriParser(e.RequestData.FromHeader.Uri);
                string cleanFromUri = clear.Scheme + ":" + clear.UserAtHost;

                log.Info("New MWI subscribe session from '" + cleanFromUri + "', " + $"Requested expiration: {e.RequestedExpirationInterval}");

                // Global counters are updated with Interlocked because these handlers may run on
                // several threads.
                Interlocked.Increment(ref UserMwiCounters.Total._proxySubscribeReceived);

                LyncUserBase fromUser;
                if (!_lyncPlatform.TryResolveLyncUser(cleanFromUri, out fromUser))
                {
                    // 404 Not found
                    log.Warn($"Terminating MWI subscribe session from unknown user '{cleanFromUri}'");
                    // An unknown user is answered with 404 and counted separately.
                    ProxyMwiSessionHandler.SafeDecline(e.Session, 404, "Unknown user");
                    Interlocked.Increment(ref UserMwiCounters.Total._proxySubscribeDeclinedUnknownUser);

                    return;
                }

                if (fromUser.IslocalUser)
                {
                    // Handle normally
                    var localUser = (LyncUser) fromUser;
                    // The per-user counter is incremented without Interlocked, unlike the global
                    // totals.
                    localUser.UserMwiCounters._proxySubscribeReceived++;
                    var proxyMwiSessionHandler = new ProxyMwiSessionHandler(localUser, e);
                    // The handler is tracked on the user before it starts.
                    localUser.TrackProxyMwiSession(proxyMwiSessionHandler);
                    proxyMwiSessionHandler.Start();
                }
                else
                {
                    try
                    {
                        // A non-local user is cast to RemoteHaLyncUser; if the cast or the lookup
                        // throws, the inner catch answers with 500.
                        string ownerProxyAddress = ((RemoteHaLyncUser) fromUser).GetUserOwnerRedirectUri();

                        // Redirect to owner contact URI
                        log.Info($"Sending MWI subscribe redirect from user '{cleanFromUri}' to HA owner '{ownerProxyAddress}'");
                        var options = new SubscriptionSessionDeclineOptions();
                        options.Headers.Add(new SignalingHeader("Contact", "<" + ownerProxyAddress + ">"));
                        // A 303 with a Contact header pointing at the owner redirects the
                        // subscriber. The success counter is incremented only after EndDecline
                        // completes without error.
                        e.Session.BeginDecline(303, options, ar => // REDIRECT
                        {
                            try
                            {
                                e.Session.EndDecline(ar);
                                Interlocked.Increment(ref UserMwiCounters.Total._proxyRedirectToOwner);
                            }
                            catch (Exception ex)
                            {
                                Interlocked.Increment(ref UserMwiCounters.Total._proxyRedirectFail);
                                log.Warn(ex, "EndDecline error sending MWI redirect to '" + cleanFromUri + "'");
                            }
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        Interlocked.Increment(ref UserMwiCounters.Total._proxyRedirectFail);
                        log.Warn(ex, "Failed to start send MWI redirect to '" + cleanFromUri + "'");
                        // Used only when the redirect could not be started; failures inside the
                        // callback are only counted and logged.
                        ProxyMwiSessionHandler.SafeDecline(e.Session, 500, "Redirect failed");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged, and the session is not declined at this level.
                log.Warn(ex, "MwiSubscribeSessionReceived error");
            }
        }
    }
}
