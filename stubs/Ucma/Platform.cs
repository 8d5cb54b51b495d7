/*
 * Stand-in for the UCMA 5 SDK: the collaboration platform and its local endpoints. A provisioned
 * platform reports one trusted application endpoint once it starts; endpoints go through
 * Establishing, Established, Terminating and Terminated, and a user endpoint registers with the
 * forced host and port of its settings, else with the platform's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Rtc.Collaboration.Presence;
using Microsoft.Rtc.Internal;
using Microsoft.Rtc.Signaling;
using UcmaStandIn;

namespace Microsoft.Rtc.Collaboration
{
    public class ProvisionedApplicationPlatformSettings
    {
        public string UserAgent { get; }
        public string ApplicationId { get; }

        public ProvisionedApplicationPlatformSettings(string userAgent, string applicationId)
        {
            UserAgent = userAgent;
            ApplicationId = applicationId;
        }
    }

    public class ServerPlatformSettings
    {
        public string UserAgent { get; }
        public string LocalhostName { get; }
        public int Port { get; }

        /// <summary>
        /// The gruu argument is ignored in this stub, and ActiveGruu is built from the host name
        /// instead. UCMA, by contrast, gives the platform that GRUU.
        /// </summary>
        public ServerPlatformSettings(string userAgent, string localhost, int port, string gruu)
        {
            UserAgent = userAgent;
            LocalhostName = localhost;
            Port = port;
        }
    }

    public class ApplicationEndpointSettingsDiscoveredEventArgs : EventArgs
    {
        public ApplicationEndpointSettings ApplicationEndpointSettings { get; }

        internal ApplicationEndpointSettingsDiscoveredEventArgs(ApplicationEndpointSettings settings)
        {
            ApplicationEndpointSettings = settings;
        }
    }

    public class CollaborationPlatform
    {
        /// <summary>
        /// The port a provisioned platform's endpoints register to.
        /// </summary>
        private const int ProvisionedServerPort = 5061;

        private readonly ProvisionedApplicationPlatformSettings _provisionedSettings;
        private readonly List<LocalEndpoint> _endpoints = new List<LocalEndpoint>();
        private EventHandler<ApplicationEndpointSettingsDiscoveredEventArgs> _applicationEndpointSettingsHandler;
        private bool _started;

        internal string UserAgent { get; }
        internal string Host { get; }
        internal int Port { get; }

        public string ActiveGruu => _started ? $"sip:{Host};gruu;opaque=srvr:{_provisionedSettings?.ApplicationId ?? "server"}" : null;

        public CollaborationPlatform(ProvisionedApplicationPlatformSettings settings)
        {
            _provisionedSettings = settings ?? throw new ArgumentNullException(nameof(settings));
            UserAgent = settings.UserAgent;
            Host = Dns.GetHostName();
            // A provisioned platform here takes the machine's DNS host name and a fixed port.
            // UCMA, by contrast, reads the platform's settings from the provisioned topology.
            Port = ProvisionedServerPort;
        }

        public CollaborationPlatform(ServerPlatformSettings settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            UserAgent = settings.UserAgent;
            Host = settings.LocalhostName;
            Port = settings.Port;
        }

        public void RegisterForApplicationEndpointSettings(EventHandler<ApplicationEndpointSettingsDiscoveredEventArgs> handler)
        {
            _applicationEndpointSettingsHandler = handler;
        }

        internal void Add(LocalEndpoint endpoint)
        {
            lock (_endpoints) _endpoints.Add(endpoint);
        }

        public IAsyncResult BeginStartup(AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() =>
            {
                if (_started)
                    throw new InvalidOperationException("Platform already started");
                _started = true;
                if (_provisionedSettings != null)
                {
                    var settings = new ApplicationEndpointSettings($"sip:{_provisionedSettings.ApplicationId}@{Host}");
                    AsyncOperation.Raise(_applicationEndpointSettingsHandler, this, new ApplicationEndpointSettingsDiscoveredEventArgs(settings));
                }
            }, userCallback, state);
        }

        public void EndStartup(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        /// <summary>
        /// Terminates every endpoint of the platform.
        /// </summary>
        public IAsyncResult BeginShutdown(AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() =>
            {
                LocalEndpoint[] endpoints;
                lock (_endpoints) endpoints = _endpoints.ToArray();
                foreach (var endpoint in endpoints)
                    endpoint.Terminate("PlatformShutdown");
                _started = false;
            }, userCallback, state);
        }

        public void EndShutdown(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        /// <summary>
        /// All three certificate-change methods throw NotSupportedException in this stub. UCMA, by
        /// contrast, switches the certificate the platform uses for its connections.
        /// </summary>
        public IAsyncResult BeginChangeCertificate(X509Certificate certificate, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginChangeCertificate(string certificateIssuerName, byte[] certificateSerialNumber, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndChangeCertificate(IAsyncResult result) => throw new NotSupportedException();
    }

    public class ApplicationEndpointSettings
    {
        public string OwnerUri { get; }
        public bool UseRegistration { get; set; }
        public bool IsDefaultRoutingEndpoint { get; set; }
        public bool ProvisioningDataQueryDisabled { get; set; }
        public bool PublishingQoeMetricsDisabled { get; set; }

        public ApplicationEndpointSettings(string ownerUri)
        {
            OwnerUri = ownerUri;
        }
    }

    public class UserEndpointSettings
    {
        public string OwnerUri { get; }
        public string EndpointFqdn { get; }
        public int EndpointPort { get; }
        public bool AutomaticPresencePublicationEnabled { get; set; }

        public UserEndpointSettings(string ownerUri)
        {
            OwnerUri = ownerUri;
        }

        public UserEndpointSettings(string ownerUri, string serverName, int serverPort)
        {
            OwnerUri = ownerUri;
            EndpointFqdn = serverName;
            EndpointPort = serverPort;
        }
    }

    public enum LocalEndpointState
    {
        Idle,
        Establishing,
        Established,
        Terminating,
        Terminated,
    }

    public class LocalEndpointStateChangedEventArgs : EventArgs
    {
        public LocalEndpointState PreviousState { get; }
        public LocalEndpointState State { get; }
        public string Reason { get; }

        internal LocalEndpointStateChangedEventArgs(LocalEndpointState previousState, LocalEndpointState state, string reason)
        {
            PreviousState = previousState;
            State = state;
            Reason = reason;
        }
    }

    /// <summary>
    /// An endpoint of this process. Its names are made from the owner URI of its settings.
    /// </summary>
    public abstract class LocalEndpoint
    {
        private readonly object _syncRoot = new object();
        private readonly Dictionary<Type, Delegate> _incomingCallHandlers = new Dictionary<Type, Delegate>();
        private LocalEndpointState _state;

        public CollaborationPlatform Platform { get; }
        public string OwnerUri { get; }
        public string OwnerDisplayName { get; }
        public string OwnerPhoneUri { get; }
        public string DefaultDomain { get; }
        public string EndpointUri => $"sip:{Platform.Host}:{Platform.Port};transport=tcp";
        public LocalEndpointState State => _state;
        public RealTimeEndpoint InnerEndpoint { get; }
        public LocalOwnerPresence LocalOwnerPresence { get; }
        internal virtual bool IsDefaultRoutingEndpoint => false;

        public event EventHandler<LocalEndpointStateChangedEventArgs> StateChanged;

        internal LocalEndpoint(CollaborationPlatform platform, string ownerUri, bool registers)
        {
            Platform = platform ?? throw new ArgumentNullException(nameof(platform));
            var uri = new SipUriParser(ownerUri);
            OwnerUri = ownerUri;
            OwnerDisplayName = uri.User;
            OwnerPhoneUri = $"{uri.Scheme}:{uri.UserAtHost};user=phone";
            DefaultDomain = uri.Host;
            InnerEndpoint = registers ? new SipEndpoint(this) : new RealTimeEndpoint(this);
            LocalOwnerPresence = new LocalOwnerPresence(this);
            platform.Add(this);
        }

        public void RegisterForIncomingCall<TCall>(EventHandler<CallReceivedEventArgs<TCall>> handler) where TCall : Call
        {
            lock (_incomingCallHandlers) _incomingCallHandlers[typeof(TCall)] = handler;
        }

        public void UnregisterForIncomingCall<TCall>(EventHandler<CallReceivedEventArgs<TCall>> handler) where TCall : Call
        {
            lock (_incomingCallHandlers) _incomingCallHandlers.Remove(typeof(TCall));
        }

        internal EventHandler<CallReceivedEventArgs<TCall>> GetIncomingCallHandler<TCall>() where TCall : Call
        {
            lock (_incomingCallHandlers) return _incomingCallHandlers.TryGetValue(typeof(TCall), out var handler) ? (EventHandler<CallReceivedEventArgs<TCall>>)handler : null;
        }

        private bool SetState(LocalEndpointState state, string reason, params LocalEndpointState[] from)
        {
            LocalEndpointState previous;
            lock (_syncRoot)
            {
                previous = _state;
                if (!from.Contains(previous))
                    return false;
                _state = state;
            }
            StateChanged?.Invoke(this, new LocalEndpointStateChangedEventArgs(previous, state, reason));
            return true;
        }

        /// <summary>
        /// What the endpoint does with the server once Established (a user endpoint registers).
        /// </summary>
        internal virtual void OnEstablished()
        {
        }

        public IAsyncResult BeginEstablish(AsyncCallback userCallback, object state)
        {
            // Establishing here contacts no server. The endpoint is added to the in-process
            // directory and completes at once with 200 OK. UCMA, by contrast, exchanges SIP
            // requests with the server first and can fail on its answer.
            return AsyncOperation.Begin(Task.Run(() =>
            {
                if (!SetState(LocalEndpointState.Establishing, "EstablishRequested", LocalEndpointState.Idle))
                    throw new InvalidOperationException("Endpoint is " + _state);
                EndpointDirectory.Add(this);
                SetState(LocalEndpointState.Established, "EstablishCompleted", LocalEndpointState.Establishing);
                OnEstablished();
                return new SipResponseData(200, "OK");
            }), userCallback, state);
        }

        /// <summary>
        /// This overload throws NotSupportedException in this stub, whereas UCMA sends the
        /// additional headers with the endpoint's establishing request.
        /// </summary>
        public IAsyncResult BeginEstablish(IEnumerable<SignalingHeader> additionalHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();

        public SipResponseData EndEstablish(IAsyncResult result)
        {
            return AsyncOperation.End<SipResponseData>(result);
        }

        internal void Terminate(string reason)
        {
            if (SetState(LocalEndpointState.Terminating, reason, LocalEndpointState.Idle, LocalEndpointState.Establishing, LocalEndpointState.Established))
            {
                EndpointDirectory.Remove(this);
                (InnerEndpoint as SipEndpoint)?.SetRegistration(RegistrationState.Unregistered, null, 0, reason);
                SetState(LocalEndpointState.Terminated, reason, LocalEndpointState.Terminating);
            }
        }

        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() => Terminate("TerminateRequested"), userCallback, state);
        }

        public void EndTerminate(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        public IAsyncResult BeginGetProvisioningData(AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(Task.Run(() =>
            {
                if (_state != LocalEndpointState.Established)
                    throw new InvalidOperationException("Endpoint is " + _state);
                return ServerPart.GetProvisioningData(OwnerUri);
            }), userCallback, state);
        }

        public ProvisioningData EndGetProvisioningData(IAsyncResult result)
        {
            return AsyncOperation.End<ProvisioningData>(result);
        }
    }

    public class ApplicationEndpoint : LocalEndpoint
    {
        private readonly ApplicationEndpointSettings _settings;

        internal ConnectionContext ProxyInformation { get; private set; }
        internal override bool IsDefaultRoutingEndpoint => _settings.IsDefaultRoutingEndpoint;

        public ApplicationEndpoint(CollaborationPlatform platform, ApplicationEndpointSettings settings)
            : base(platform, settings.OwnerUri, false)
        {
            _settings = settings;
        }

        /// <summary>
        /// The outbound proxy that requests of this endpoint go through.
        /// </summary>
        public void SetProxyInformation(ConnectionContext connectionContext)
        {
            ProxyInformation = connectionContext;
        }

        /// <summary>
        /// Draining throws NotSupportedException in this stub, whereas UCMA stops the endpoint from
        /// taking new work and lets its current work finish.
        /// </summary>
        public IAsyncResult BeginDrain(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDrain(IAsyncResult result) => throw new NotSupportedException();
    }

    public class UserEndpoint : LocalEndpoint
    {
        private readonly UserEndpointSettings _settings;

        public string OwnerVoicemailUri { get; }
        public new SipEndpoint InnerEndpoint => (SipEndpoint)base.InnerEndpoint;

        public UserEndpoint(CollaborationPlatform platform, UserEndpointSettings settings)
            : base(platform, settings.OwnerUri, true)
        {
            _settings = settings;
            OwnerVoicemailUri = settings.OwnerUri + ";opaque=app:voicemail";
        }

        internal override void OnEstablished()
        {
            bool forced = !string.IsNullOrEmpty(_settings.EndpointFqdn);
            InnerEndpoint.SetRegistration(RegistrationState.Registered, forced ? _settings.EndpointFqdn : Platform.Host,
                forced ? _settings.EndpointPort : Platform.Port, "RegisterSucceeded");
        }
    }
}
