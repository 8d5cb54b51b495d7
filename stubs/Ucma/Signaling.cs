/*
 * Stand-in for the UCMA 5 SDK: SIP addresses, headers and the signaling endpoints. An OPTIONS
 * request sent with a ConnectionContext really goes to that host and port over TCP; any other
 * message goes to the stand-in's server part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Internal;
using Microsoft.Rtc.Internal.Signaling;
using UcmaStandIn;

namespace Microsoft.Rtc.Signaling
{
    /// <summary>
    /// Parses and rebuilds sip:, sips: and tel: URIs, and models the headers, request and response
    /// data and the signaling endpoints used to send and receive SIP traffic. Incoming messages,
    /// subscription lookups and registration changes enter through the internal ReceiveMessage,
    /// GetSubscriptionHandler and SetRegistration. The raw-body send overloads, and the terminate,
    /// register and unregister calls, throw NotSupportedException in this stub, where UCMA carries
    /// them out.
    /// </summary>
    public class SipUriParameter
    {
        public string Name { get; }
        public string Value { get; }

        public SipUriParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// A sip:, sips: or tel: URI taken apart and put together again.
    /// </summary>
    public class SipUriParser
    {
        private readonly List<SipUriParameter> _parameters = new List<SipUriParameter>();

        public string Scheme { get; private set; }
        public string User { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// The number of a tel: URI.
        /// </summary>
        public string OpaquePart { get; private set; }

        public UriHostNameType HostNameType => Uri.CheckHostName(Host);
        public string UserAtHost => string.IsNullOrEmpty(User) ? Host : User + "@" + Host;

        public string UserParameter
        {
            get { return GetParameter("user"); }
            set { SetParameter("user", value); }
        }

        public string OpaqueUriParameter
        {
            get { return GetParameter("opaque"); }
            set { SetParameter("opaque", value); }
        }

        private SipUriParser()
        {
        }

        public SipUriParser(string uri)
        {
            if (!TryParseInto(uri, this))
                throw new ArgumentException("Invalid SIP URI '" + uri + "'", nameof(uri));
        }

        public static bool TryParse(string uri, out SipUriParser sipUriParser)
        {
            sipUriParser = new SipUriParser();
            if (TryParseInto(uri, sipUriParser))
                return true;
            sipUriParser = null;
            return false;
        }

        private static bool TryParseInto(string uri, SipUriParser p)
        {
            int colon = uri?.IndexOf(':') ?? -1;
            if (colon <= 0)
                return false;
            p.Scheme = uri.Substring(0, colon).Trim();
            string[] parts = uri.Substring(colon + 1).Split('?')[0].Split(';');
            foreach (string parameter in parts.Skip(1).Where(x => x.Length > 0))
            {
                int eq = parameter.IndexOf('=');
                p._parameters.Add(eq < 0 ? new SipUriParameter(parameter, null) : new SipUriParameter(parameter.Substring(0, eq), parameter.Substring(eq + 1)));
            }

            string address = parts[0].Trim();
            if (p.Scheme.Equals("tel", StringComparison.OrdinalIgnoreCase))
            {
                p.OpaquePart = address;
                return address.Length > 0;
            }
            if (!p.Scheme.Equals("sip", StringComparison.OrdinalIgnoreCase) && !p.Scheme.Equals("sips", StringComparison.OrdinalIgnoreCase))
                return false;

            int at = address.LastIndexOf('@');
            p.User = at < 0 ? null : address.Substring(0, at);
            string hostPort = address.Substring(at + 1);
            int portColon = hostPort.LastIndexOf(':');
            if (portColon > hostPort.LastIndexOf(']'))
            {
                if (!int.TryParse(hostPort.Substring(portColon + 1), out int port))
                    return false;
                p.Port = port;
                hostPort = hostPort.Substring(0, portColon);
            }
            p.Host = hostPort;
            return Uri.CheckHostName(hostPort.Trim('[', ']')) != UriHostNameType.Unknown && at != 0;
        }

        public void AddParameter(SipUriParameter parameter)
        {
            _parameters.Add(parameter);
        }

        private string GetParameter(string name)
        {
            return _parameters.LastOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        private void SetParameter(string name, string value)
        {
            _parameters.RemoveAll(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (value != null)
                _parameters.Add(new SipUriParameter(name, value));
        }

        public override string ToString()
        {
            var sb = new StringBuilder(Scheme).Append(':');
            if (OpaquePart != null)
                sb.Append(OpaquePart);
            else
                sb.Append(UserAtHost).Append(Port > 0 ? ":" + Port : "");
            foreach (var parameter in _parameters)
                sb.Append(';').Append(parameter.Name).Append(parameter.Value == null ? "" : "=" + parameter.Value);
            return sb.ToString();
        }
    }

    public class SignalingHeader
    {
        private readonly string _value;

        public string Name { get; }

        public SignalingHeader(string name, string value)
        {
            Name = name;
            _value = value;
        }

        public string GetValue()
        {
            return _value;
        }
    }

    public class RealTimeAddress
    {
        public string Uri { get; }

        public RealTimeAddress(string uri)
        {
            Uri = uri;
        }
    }

    /// <summary>
    /// The host and port a request is sent to.
    /// </summary>
    public class ConnectionContext
    {
        public string Host { get; }
        public int Port { get; }

        public ConnectionContext(string host, int port)
        {
            Host = host;
            Port = port;
        }
    }

    public enum MessageType
    {
        Message,
        Notify,
        Options,
    }

    public class ContentDescription
    {
        internal string Body { get; }

        /// <summary>
        /// The content type is dropped and only the body is kept, whereas UCMA's ContentDescription
        /// also keeps the content type.
        /// </summary>
        public ContentDescription(ContentType contentType, string body)
        {
            Body = body;
        }
    }

    public class SendMessageOptions
    {
        public ContentDescription ContentDescription { get; set; }
        public ConnectionContext ConnectionContext { get; set; }
        public List<SignalingHeader> Headers { get; } = new List<SignalingHeader>();
        internal string LocalIdentityUri { get; private set; }
        internal string LocalIdentityDisplayName { get; private set; }

        public void SetLocalIdentity(string uri, string displayName)
        {
            LocalIdentityUri = uri;
            LocalIdentityDisplayName = displayName;
        }
    }

    public class FromToHeader
    {
        public string Uri { get; }
        public string DisplayName { get; }

        public FromToHeader(string uri, string displayName)
        {
            Uri = uri;
            DisplayName = displayName;
        }
    }

    public class SipRequestData
    {
        public FromToHeader FromHeader { get; }
        public FromToHeader ToHeader { get; }
        public string UserAgent { get; }
        public long CSeq { get; }
        public IEnumerable<SignalingHeader> SignalingHeaders { get; }

        public SipRequestData(FromToHeader fromHeader, FromToHeader toHeader, string userAgent, long cseq, IEnumerable<SignalingHeader> signalingHeaders)
        {
            FromHeader = fromHeader;
            ToHeader = toHeader;
            UserAgent = userAgent;
            CSeq = cseq;
            SignalingHeaders = (signalingHeaders ?? new SignalingHeader[0]).ToList();
        }
    }

    public class SipResponseData
    {
        public int ResponseCode { get; }
        public string ResponseText { get; }
        public IEnumerable<SignalingHeader> SignalingHeaders { get; }

        public SipResponseData(int responseCode, string responseText, IEnumerable<SignalingHeader> signalingHeaders = null)
        {
            ResponseCode = responseCode;
            ResponseText = responseText;
            SignalingHeaders = (signalingHeaders ?? new SignalingHeader[0]).ToList();
        }
    }

    public class SipMessageData
    {
    }

    public class RealTimeException : Exception
    {
        public RealTimeException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class ConnectionFailureException : RealTimeException
    {
        public ConnectionFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class FailureResponseException : RealTimeException
    {
        public SipResponseData ResponseData { get; }

        public FailureResponseException(SipResponseData responseData) : base(responseData.ResponseCode + " " + responseData.ResponseText)
        {
            ResponseData = responseData;
        }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        internal int ResponseCode { get; private set; } = 200;

        public MessageType MessageType { get; }
        public SipRequestData RequestData { get; }
        /// <summary>
        /// Nothing in this stub reads this flag: ReceiveMessage returns 200 unless SendResponse was
        /// called, while in UCMA setting it stops the automatic answer and leaves the response to
        /// the handler.
        /// </summary>
        public bool DisableAutomaticResponse { get; set; }

        internal MessageReceivedEventArgs(MessageType messageType, SipRequestData requestData)
        {
            MessageType = messageType;
            RequestData = requestData;
        }

        /// <summary>
        /// Only records the code for ReceiveMessage to return; nothing is sent from here, unlike
        /// UCMA, which sends the response to the remote side.
        /// </summary>
        public void SendResponse(int responseCode)
        {
            ResponseCode = responseCode;
        }
    }

    /// <summary>
    /// The signaling side of a local endpoint.
    /// </summary>
    public class RealTimeEndpoint
    {
        private readonly Dictionary<string, EventHandler<SubscriptionSessionReceivedEventArgs>> _subscriptionHandlers =
            new Dictionary<string, EventHandler<SubscriptionSessionReceivedEventArgs>>(StringComparer.OrdinalIgnoreCase);

        internal LocalEndpoint Owner { get; }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        internal RealTimeEndpoint(LocalEndpoint owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// The supported content types are ignored in this stub; only the last handler given for
        /// each event package name, compared case-insensitively, is kept.
        /// </summary>
        public void RegisterForSubscriptionSession(string eventPackageName, IEnumerable<ContentType> supportedContentTypes, EventHandler<SubscriptionSessionReceivedEventArgs> handler)
        {
            lock (_subscriptionHandlers) _subscriptionHandlers[eventPackageName] = handler;
        }

        public void UnregisterForSubscriptionSession(string eventPackageName)
        {
            lock (_subscriptionHandlers) _subscriptionHandlers.Remove(eventPackageName);
        }

        internal EventHandler<SubscriptionSessionReceivedEventArgs> GetSubscriptionHandler(string eventPackageName)
        {
            lock (_subscriptionHandlers) return _subscriptionHandlers.TryGetValue(eventPackageName, out var handler) ? handler : null;
        }

        /// <summary>
        /// Raises MessageReceived and gives the response sent: 200 unless the handler answered.
        /// </summary>
        internal int ReceiveMessage(MessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
            return e.ResponseCode;
        }

        public IAsyncResult BeginSendMessage(MessageType messageType, RealTimeAddress sessionTarget, SendMessageOptions options, AsyncCallback userCallback, object state)
        {
            Task<SipResponseData> work = messageType == MessageType.Options && options?.ConnectionContext != null
                ? Task.Run(() => SendOptions(options.ConnectionContext, sessionTarget))
                : Task.Run(() => ServerPart.ReceiveMessage(Owner, messageType, sessionTarget, options));
            return AsyncOperation.Begin(work, userCallback, state);
        }

        /// <summary>
        /// These raw-body overloads throw in this stub, while UCMA sends the message.
        /// </summary>
        public IAsyncResult BeginSendMessage(MessageType messageType, RealTimeAddress sessionTarget, ContentType contentType, byte[] body, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginSendMessage(MessageType messageType, RealTimeAddress sessionTarget, ContentType contentType, byte[] body, IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();

        public SipResponseData EndSendMessage(IAsyncResult result)
        {
            return AsyncOperation.End<SipResponseData>(result);
        }

        /// <summary>
        /// Terminating throws in this stub, while UCMA shuts the endpoint down.
        /// </summary>
        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminate(IAsyncResult result) => throw new NotSupportedException();

        /// <summary>
        /// Sends one SIP OPTIONS request over TCP and succeeds on a 2xx status line.
        /// </summary>
        private SipResponseData SendOptions(ConnectionContext connectionContext, RealTimeAddress target)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    if (!client.ConnectAsync(connectionContext.Host, connectionContext.Port).Wait(TimeSpan.FromSeconds(5)))
                        throw new TimeoutException("Connect timeout");
                }
                catch (Exception ex)
                {
                    throw new ConnectionFailureException($"Cannot connect to '{connectionContext.Host}:{connectionContext.Port}'", ex);
                }

                client.ReceiveTimeout = 5000;
                string callId = Guid.NewGuid().ToString("N");
                string request =
                    $"OPTIONS {target.Uri} SIP/2.0\r\n" +
                    $"Via: SIP/2.0/TCP {client.Client.LocalEndPoint};branch=z9hG4bK{callId}\r\n" +
                    "Max-Forwards: 70\r\n" +
                    $"From: <{Owner.OwnerUri}>;tag={callId.Substring(0, 8)}\r\n" +
                    $"To: <{target.Uri}>\r\n" +
                    $"Call-ID: {callId}\r\n" +
                    "CSeq: 1 OPTIONS\r\n" +
                    $"User-Agent: {Owner.Platform.UserAgent}\r\n" +
                    "Content-Length: 0\r\n\r\n";
                var stream = client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                stream.Write(bytes, 0, bytes.Length);

                string statusLine = new StreamReader(stream, Encoding.ASCII).ReadLine() ?? "";
                string[] status = statusLine.Split(new[] { ' ' }, 3);
                if (status.Length < 2 || !status[0].StartsWith("SIP/2.0") || !int.TryParse(status[1], out int code))
                    throw new RealTimeException($"Invalid OPTIONS response '{statusLine}'");
                var response = new SipResponseData(code, status.Length > 2 ? status[2] : "");
                if (code < 200 || code > 299)
                    throw new FailureResponseException(response);
                return response;
            }
        }
    }

    public class SipPeerToPeerEndpoint : RealTimeEndpoint
    {
        private SipPeerToPeerEndpoint() : base(null) { }
        public IAsyncResult BeginSendMessage(string localIdentityUri, MessageType messageType, RealTimeAddress sessionTarget, ContentType contentType, byte[] body, IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    public enum RegistrationState
    {
        Unregistered,
        Registered,
    }

    public enum ServiceState
    {
        Unknown,
        Active,
    }

    public class RegistrationStateChangedEventArgs : EventArgs
    {
        public RegistrationState PreviousState { get; }
        public RegistrationState State { get; }
        public string Reason { get; }
        public ServiceState UserServicesState { get; }

        internal RegistrationStateChangedEventArgs(RegistrationState previousState, RegistrationState state, string reason, ServiceState userServicesState)
        {
            PreviousState = previousState;
            State = state;
            Reason = reason;
            UserServicesState = userServicesState;
        }
    }

    /// <summary>
    /// The registering side of a user endpoint.
    /// </summary>
    public class SipEndpoint : RealTimeEndpoint
    {
        private RegistrationState _registrationState;

        public string Server { get; private set; }
        public int ServerPort { get; private set; }

        public event EventHandler<RegistrationStateChangedEventArgs> RegistrationStateChanged;

        internal SipEndpoint(LocalEndpoint owner) : base(owner)
        {
        }

        internal void SetRegistration(RegistrationState state, string server, int serverPort, string reason)
        {
            var previous = _registrationState;
            _registrationState = state;
            Server = server;
            ServerPort = serverPort;
            RegistrationStateChanged?.Invoke(this, new RegistrationStateChangedEventArgs(previous, state, reason,
                state == RegistrationState.Registered ? ServiceState.Active : ServiceState.Unknown));
        }

        /// <summary>
        /// Registration calls throw in this stub, so the state changes only through
        /// SetRegistration, while UCMA sends REGISTER to the server.
        /// </summary>
        public IAsyncResult BeginRegister(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginRegister(IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndRegister(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUnregister(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndUnregister(IAsyncResult result) => throw new NotSupportedException();
    }
}
