using System;
using System.Collections.Generic;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;
using Microsoft.Rtc.Signaling;
using NLog;
using System.Text.RegularExpressions;

namespace TorroVo.ProxyPlatform
{
    // http://tools.ietf.org/html/rfc3325#section-9.2
    //
    // When an end user device in a trusted network knows that the identity it 
    // places in the From field may not be sufficient to assert to the 
    // network provider of services the calling user's identity, it can add 
    // an unsolicited P-Preferred-Identity header field to a request sent to 
    // the nearest proxy, containing the address or addresses it wants 
    // placed in the P-Asserted-Identity header field.

    internal class IncomingCallImpersonation
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly AudioVideoCall _incomingCall;
        private readonly AudioVideoCall _outgoingCall;

        public const string PAssertedIdentity = "P-Asserted-Identity";
        private static Regex s_PaidRegex = new Regex("(\"(?<DISPLAYNAME>[^\\\"]+)\")?\\s*<(?<SIPURI>[^>]+)>(\\s*,\\s*<(?<TELURI>[^>]+)>)?", RegexOptions.Compiled);


        public IncomingCallImpersonation(AudioVideoCall incomingCall, AudioVideoCall outgoingCall)
        {
            if (incomingCall.State != CallState.Incoming || outgoingCall.State == CallState.Terminated)
            {
                log.Warn("IncomingCallImpersonation illegal calls state");
                return;
            }

            _incomingCall = incomingCall;
            _outgoingCall = outgoingCall;

            outgoingCall.ProvisionalResponseReceived += OutgoingCallProvisionalResponseReceived;
            outgoingCall.StateChanged += OutgoingCallStateChanged;
        }

        void OutgoingCallStateChanged(object sender, CallStateChangedEventArgs e)
        {
            if (e.State == CallState.Terminated)
            {
                AudioVideoCall call = (AudioVideoCall) sender;
                call.StateChanged -= OutgoingCallStateChanged;
                call.ProvisionalResponseReceived -= OutgoingCallProvisionalResponseReceived;
            }
        }

        void OutgoingCallProvisionalResponseReceived(object sender, CallProvisionalResponseReceivedEventArgs e)
        {
            try
            {
                string sipUri, telUri, displayName;

                if (TryParsePAssertedIdentity(e.ResponseData.SignalingHeaders, out sipUri, out telUri, out displayName))
                {
                    log.Info("Impersonating incoming call as display name: '" + displayName + "', sipUri: '" + sipUri + "', telUri: '" + telUri + "'");
                    _incomingCall.Conversation.Impersonate(sipUri, telUri, displayName);
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to impersonate incoming call");
            }
        }

        private bool TryParsePAssertedIdentity(IEnumerable<SignalingHeader> signalingHeaders, out string sipUri,
                                               out string telUri, out string displayName)
        {
            sipUri = telUri = displayName = null;

            //See: https://tools.ietf.org/html/rfc3325#page-8
            // When a proxy server inserts a P-Asserted-Identity header field into a
            // SIP message, the proxy decides what the identity of the caller is, 
            // overwrites any information received from the user agent, and passes
            // it in the P-Asserted-Identity header field. 

            var found = false;
            foreach (var h in signalingHeaders)
            {
                if (h.Name.Equals(PAssertedIdentity, StringComparison.OrdinalIgnoreCase))
                {
                    var value = h.GetValue();
                    if (!String.IsNullOrEmpty(value))
                    {
                        var m = s_PaidRegex.Match(value);
                        if (m.Success)
                        {
                            Group sipGroup = m.Groups["SIPURI"];
                            if (sipGroup.Success)
                            {
                                string sip = sipGroup.Value;
                                if (sipUri == null) //take only first one
                                {
                                    found = true;
                                    sipUri = sip;
                                }
                                else
                                    telUri = sip;
                            }

                            Group dnGroup = m.Groups["DISPLAYNAME"];
                            if (dnGroup.Success)
                            {
                                displayName = dnGroup.Value;
                            }

                            Group telGroup = m.Groups["TELURI"];
                            if (telGroup.Success)
                            {
                                telUri = telGroup.Value;
                            }
                        }
                    }
                }
            }
            return found;
        }
    }
}
