/*
 * Stand-in for the UCMA 5 SDK: the part of the Lync server and of the SIP proxy that the program
 * talks to, for tests. It sends in calls, presence notifications, SUBSCRIBEs and messages, and
 * keeps what the program sends out: the calls it places, its answers, NOTIFYs and messages. The
 * program itself never calls this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;
using Microsoft.Rtc.Collaboration.Presence;
using Microsoft.Rtc.Internal;
using Microsoft.Rtc.Internal.Signaling;
using Microsoft.Rtc.Signaling;

namespace UcmaStandIn
{
    public static class ServerPart
    {
        private static readonly object s_syncRoot = new object();
        private static readonly Dictionary<Call, ServerCall> s_calls = new Dictionary<Call, ServerCall>();
        private static readonly List<ServerCall> s_placedCalls = new List<ServerCall>();
        private static readonly List<ServerMessage> s_messages = new List<ServerMessage>();
        private static readonly Dictionary<string, ProvisioningData> s_provisioningData = new Dictionary<string, ProvisioningData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The server's own side of every call and request.
        /// </summary>
        internal static readonly LocalEndpoint Endpoint = new ApplicationEndpoint(
            new CollaborationPlatform(new ServerPlatformSettings("Stand-in server", "server.standin", 5061, null)),
            new ApplicationEndpointSettings("sip:server@server.standin"));

        /// <summary>
        /// Calls the program placed to the server or the proxy, oldest first.
        /// </summary>
        public static ServerCall[] PlacedCalls
        {
            get { lock (s_syncRoot) return s_placedCalls.ToArray(); }
        }

        /// <summary>
        /// Messages (an unsolicited NOTIFY, for example) the program sent, oldest first.
        /// </summary>
        public static ServerMessage[] Messages
        {
            get { lock (s_syncRoot) return s_messages.ToArray(); }
        }

        /// <summary>
        /// Calls the program from 'from' to 'to': the endpoint owning 'to', else the default
        /// routing endpoint, gets it, replacing callToReplace when one is given.
        /// </summary>
        public static ServerCall DeliverCall(string from, string to, string userAgent, string displayName, Call callToReplace = null)
        {
            var conversation = new Conversation(Endpoint);
            conversation.Impersonate(from, null, displayName);
            var call = new AudioVideoCall(conversation);
            var serverCall = Track(call, new SipRequestData(new FromToHeader(from, displayName), new FromToHeader(to, null), userAgent, 1, null));
            call.Establish(to, null, userAgent, callToReplace).ContinueWith(t => t.Exception);
            return serverCall;
        }

        /// <summary>
        /// A presence notification with one category to a user's endpoint; false when that endpoint
        /// is not subscribed to its own presence.
        /// </summary>
        public static bool DeliverPresence(string userUri, string categoryName, string categoryDataXml)
        {
            var presence = EndpointDirectory.Find(userUri, null, false)?.LocalOwnerPresence;
            if (presence == null || !presence.IsSubscribed)
                return false;
            var category = new PresenceCategoryWithMetaData(categoryName, new PresenceCategory(categoryDataXml));
            Task.Run(() => presence.ReceiveNotification(new LocalPresentityNotificationEventArgs(new[] { category })));
            return true;
        }

        /// <summary>
        /// A message-summary SUBSCRIBE from 'from' to the endpoint owning 'to', else to the default
        /// routing endpoint. A polling SUBSCRIBE asks for the state once.
        /// </summary>
        public static ServerSubscription DeliverSubscribe(string from, string to, bool polling)
        {
            var subscription = new ServerSubscription(polling);
            var endpoint = EndpointDirectory.Find(to, null, true);
            var handler = endpoint?.InnerEndpoint.GetSubscriptionHandler("message-summary");
            if (handler == null)
            {
                subscription.Answer(489, null, null);
                return subscription;
            }
            var requestData = new SipRequestData(new FromToHeader(from, null), new FromToHeader(to, null), null, 1, null);
            var e = new SubscriptionSessionReceivedEventArgs(subscription.Session, requestData, polling, polling ? 0 : 3600);
            Task.Run(() => handler(endpoint.InnerEndpoint, e));
            return subscription;
        }

        /// <summary>
        /// Sends a request outside any dialog and gives the response code.
        /// </summary>
        public static int DeliverMessage(MessageType messageType, string from, string to)
        {
            var endpoint = EndpointDirectory.Find(to, null, true);
            if (endpoint == null)
                return 404;
            var requestData = new SipRequestData(new FromToHeader(from, null), new FromToHeader(to, null), null, 1, null);
            return endpoint.InnerEndpoint.ReceiveMessage(new MessageReceivedEventArgs(messageType, requestData));
        }

        /// <summary>
        /// What GetProvisioningData gives the user's endpoint from now on.
        /// </summary>
        public static void SetProvisioningData(string userUri, IEnumerable<KeyValuePair<string, string>> normalizationRules, IDictionary<string, string> properties)
        {
            var serverConfiguration = new ServerConfiguration();
            foreach (var property in properties ?? new Dictionary<string, string>())
                serverConfiguration.Properties[property.Key] = property.Value;
            var rules = (normalizationRules ?? new KeyValuePair<string, string>[0]).Select(x => new NormalizationRule(x.Key, x.Value)).ToList();
            lock (s_syncRoot)
                s_provisioningData[userUri] = new ProvisioningData(new LocationProfileConfiguration(rules), serverConfiguration);
        }

        internal static ProvisioningData GetProvisioningData(string userUri)
        {
            lock (s_syncRoot)
            {
                return s_provisioningData.TryGetValue(userUri, out var data)
                    ? data
                    : new ProvisioningData(new LocationProfileConfiguration(new NormalizationRule[0]), new ServerConfiguration());
            }
        }

        private static ServerCall Track(AudioVideoCall call, SipRequestData requestData)
        {
            var serverCall = new ServerCall(call, requestData);
            lock (s_syncRoot)
                s_calls[call] = serverCall;
            return serverCall;
        }

        internal static void ReceiveCall(AudioVideoCall call, SipRequestData requestData)
        {
            var serverCall = Track(call, requestData);
            lock (s_syncRoot)
                s_placedCalls.Add(serverCall);
        }

        private static ServerCall Find(Call call)
        {
            lock (s_syncRoot)
                return call != null && s_calls.TryGetValue(call, out var serverCall) ? serverCall : null;
        }

        internal static void CallRejected(Call call, SipResponseData response)
        {
            var serverCall = Find(call);
            if (serverCall != null)
                serverCall.Rejection = response;
        }

        internal static void ReceiveTransfer(Call call, Call callToReplace)
        {
            var serverCall = Find(call) ?? throw new NotSupportedException("Transfer between endpoints of this process");
            serverCall.CallToReplace = callToReplace;
        }

        internal static SipResponseData ReceiveMessage(LocalEndpoint endpoint, MessageType messageType, RealTimeAddress target, SendMessageOptions options)
        {
            var message = new ServerMessage(messageType, options?.LocalIdentityUri ?? endpoint.OwnerUri, target.Uri,
                options?.ContentDescription?.Body, options?.Headers);
            lock (s_syncRoot)
                s_messages.Add(message);
            return new SipResponseData(200, "OK");
        }
    }

    /// <summary>
    /// The server's leg of one call, and what the program did with it.
    /// </summary>
    public class ServerCall
    {
        private readonly List<int> _tonesReceived = new List<int>();
        private readonly List<byte> _audioReceived = new List<byte>();
        private readonly List<SipResponseData> _provisionalResponses = new List<SipResponseData>();
        private readonly ToneController _toneController = new ToneController();
        private readonly SpeechSynthesisConnector _speechSynthesisConnector = new SpeechSynthesisConnector();

        public AudioVideoCall Call { get; }
        public string From { get; }
        public string To { get; }
        public string UserAgent { get; }
        public IEnumerable<SignalingHeader> Headers { get; }

        /// <summary>
        /// The final answer when the program declined or forwarded a call the server sent in.
        /// </summary>
        public SipResponseData Rejection { get; internal set; }

        /// <summary>
        /// Set when the program asks the other side to call again replacing this call.
        /// </summary>
        public Call CallToReplace { get; internal set; }

        public int[] TonesReceived
        {
            get { lock (_tonesReceived) return _tonesReceived.ToArray(); }
        }

        public byte[] AudioReceived
        {
            get { lock (_audioReceived) return _audioReceived.ToArray(); }
        }

        public SipResponseData[] ProvisionalResponses
        {
            get { lock (_provisionalResponses) return _provisionalResponses.ToArray(); }
        }

        internal ServerCall(AudioVideoCall call, SipRequestData requestData)
        {
            Call = call;
            From = requestData.FromHeader.Uri;
            To = requestData.ToHeader.Uri;
            UserAgent = requestData.UserAgent;
            Headers = requestData.SignalingHeaders;
            call.ProvisionalResponseReceived += (sender, e) => { lock (_provisionalResponses) _provisionalResponses.Add(e.ResponseData); };
            call.AudioVideoFlowConfigurationRequested += (sender, e) => ConnectMedia(e.Flow);
            _toneController.ToneReceived += (sender, e) => { lock (_tonesReceived) _tonesReceived.Add(e.Tone); };
        }

        private void ConnectMedia(AudioVideoFlow flow)
        {
            _toneController.AttachFlow(flow);
            _speechSynthesisConnector.AttachFlow(flow);
            _speechSynthesisConnector.Start();
            var speechRecognitionConnector = new SpeechRecognitionConnector();
            speechRecognitionConnector.AttachFlow(flow);
            var stream = speechRecognitionConnector.Start();
            new Thread(() =>
            {
                var buffer = new byte[1024];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (_audioReceived) _audioReceived.AddRange(buffer.Take(n));
                }
            }) { IsBackground = true }.Start();
        }

        public void Answer()
        {
            Call.Accept();
        }

        public void Decline(int responseCode)
        {
            Call.Decline(new CallDeclineOptions(responseCode));
        }

        public void SendProvisionalResponse(int responseCode, params SignalingHeader[] headers)
        {
            var options = new CallProvisionalResponseOptions();
            options.Headers.AddRange(headers);
            Call.SendProvisionalResponse(responseCode, options);
        }

        public void StartEarlyMedia()
        {
            Call.EndEstablishEarlyMedia(Call.BeginEstablishEarlyMedia(null, null));
        }

        public void SendTone(int tone)
        {
            _toneController.Send(tone, 1f);
        }

        public void SendAudio(byte[] audio)
        {
            _speechSynthesisConnector.Write(audio, 0, audio.Length);
        }

        /// <summary>
        /// A REFER asking the program's side of this call to call transferDestination.
        /// </summary>
        public void Transfer(string transferDestination)
        {
            ((AudioVideoCall)Call.Peer).ReceiveTransfer(transferDestination, Call.Conversation.LocalIdentity.Uri);
        }

        public void HangUp()
        {
            Call.Terminate();
        }
    }

    /// <summary>
    /// A SUBSCRIBE dialog the server opened, with the answers and NOTIFYs the program sent in it.
    /// </summary>
    public class ServerSubscription
    {
        private readonly List<ServerMessage> _responses = new List<ServerMessage>();
        private readonly List<string> _notifications = new List<string>();

        internal IncomingSubscriptionSession Session { get; }
        public bool IsPolling { get; }

        /// <summary>
        /// Answers to the SUBSCRIBE and its refreshes: code, body and headers.
        /// </summary>
        public ServerMessage[] Responses
        {
            get { lock (_responses) return _responses.ToArray(); }
        }

        public string[] Notifications
        {
            get { lock (_notifications) return _notifications.ToArray(); }
        }

        internal ServerSubscription(bool isPolling)
        {
            IsPolling = isPolling;
            Session = new IncomingSubscriptionSession(this);
        }

        internal void Answer(int responseCode, string body, IEnumerable<SignalingHeader> headers)
        {
            lock (_responses) _responses.Add(new ServerMessage(responseCode, body, headers));
        }

        internal void Notify(string body)
        {
            lock (_notifications) _notifications.Add(body);
        }

        public void Refresh()
        {
            Task.Run(() => Session.ReceiveRefresh());
        }

        public void Terminate()
        {
            Session.SetState(IncomingSubscriptionSessionState.Terminated);
        }
    }

    /// <summary>
    /// A request the program sent, or its answer to one.
    /// </summary>
    public class ServerMessage
    {
        public MessageType MessageType { get; }
        public int ResponseCode { get; }
        public string From { get; }
        public string To { get; }
        public string Body { get; }
        public IEnumerable<SignalingHeader> Headers { get; }

        internal ServerMessage(MessageType messageType, string from, string to, string body, IEnumerable<SignalingHeader> headers)
        {
            MessageType = messageType;
            From = from;
            To = to;
            Body = body;
            Headers = (headers ?? new SignalingHeader[0]).ToList();
        }

        internal ServerMessage(int responseCode, string body, IEnumerable<SignalingHeader> headers)
        {
            ResponseCode = responseCode;
            Body = body;
            Headers = (headers ?? new SignalingHeader[0]).ToList();
        }
    }
}
