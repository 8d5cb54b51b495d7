namespace TorroVo.ProxyPlatform
{
    using System;
    using Microsoft.Rtc.Signaling;
    using RestServer.Model.Responses;
    using WorkerRoles;

    /// <summary>
    /// Tracks proxy state
    /// </summary>
    internal class ProxyInfo
    {
        private ProxyState _state;
        private int _msgsSent;
        private int _repliesOk;
        private int _repliesErr;
        private DateTime? _startAlive;
        private DateTime? _lastAlive;
        private DateTime? _startDead;
        private DateTime? _lastDead;
        private ConnectionContext _connectionContext;
        private readonly RealTimeAddress _realTimeAddress;
        private readonly string _host;
        private readonly int _port;

        /// <summary>
        /// Proxy Host
        /// </summary>
        public string Host
        {
            get { return _host; }
        }

        /// <summary>
        /// Proxy Port
        /// </summary>
        public int Port
        {
            get { return _port; }
        }

        /// <summary>
        /// Proxy state
        /// </summary>
        public ProxyState State
        {
            get { return _state; }
        }

        /// <summary>
        /// Messages sent
        /// </summary>
        public int MsgsSent
        {
            get { return _msgsSent; }
        }

        /// <summary>
        /// Sending messages replies ok
        /// </summary>
        public int RepliesOk
        {
            get { return _repliesOk; }
        }

        /// <summary>
        /// Sending messages replies error
        /// </summary>
        public int RepliesErr
        {
            get { return _repliesErr; }
        }

        /// <summary>
        /// Last proxy check for alive
        /// </summary>
        public DateTime? LastAlive
        {
            get { return _lastAlive; }
        }

        /// <summary>
        /// Last proxy check for dead
        /// </summary>
        public DateTime? LastDead
        {
            get { return _lastDead; }
        }

        /// <summary>
        /// How long has the proxy been alive
        /// </summary>
        public TimeSpan AliveDuration
        {
            // DEVNOTE: if the proxy is alive, the duration is calculated up to now.
            get { return GetDuration(_startAlive, _state == ProxyState.Up ? DateTime.Now : _lastAlive); }
        }

        /// <summary>
        /// How long has the proxy been dead
        /// </summary>
        public TimeSpan DeadDuration
        {
            get { return GetDuration(_startDead, _state == ProxyState.Down ? DateTime.Now : _lastDead); }
        }

        /// <summary>
        /// SIP context used for sending messages
        /// </summary>
        public ConnectionContext ConnectionContext
        {
            get { return _connectionContext; }
        }

        /// <summary>
        /// SIP address we use for OPTIONS ping
        /// </summary>
        public RealTimeAddress RealTimeAddress
        {
            get { return _realTimeAddress; }
        }

        /// <summary>
        /// Is this a primary proxy?
        /// </summary>
        public bool IsPrimary { get; }

        /// <summary>
        /// Proxy state changed
        /// </summary>
        public event EventHandler<StateChangedEventArgs<ProxyState>> ProxyStateChanged;

        /// <summary>
        /// Creates a new proxy info
        /// </summary>
        public ProxyInfo(string host, int port, bool isPrimary)
        {
            _host = host;
            _port = port;
            IsPrimary = isPrimary;
            _startDead = DateTime.Now;
            _state = ProxyState.Unknown;
            _connectionContext = new ConnectionContext(_host, _port);
            _realTimeAddress = new RealTimeAddress("sip:" + _host);
        }

        /// <summary>
        /// Update state of proxy
        /// </summary>
        public void Update(bool replyOk)
        {
            // check if the state hasn't changed before we update it.
            ProxyState prevState = _state;
            ProxyState state = _state = replyOk ? ProxyState.Up : ProxyState.Down;
            bool stateChanged = prevState != state;

            _msgsSent++;
            DateTime now = DateTime.Now;
            if (state == ProxyState.Up)
            {
                _repliesOk++;
                if (stateChanged)
                {
                    _startAlive = _lastAlive = now;
                }
                else
                {
                    _lastAlive = now;
                }
            }
            else
            {
                _repliesErr++;
                if (stateChanged)
                {
                    _startDead = _lastDead = now;
                }
                else
                {
                    _lastDead = now;
                }
            }
            if (prevState != state)
            {
                ProxyStateChanged?.Invoke(this, new StateChangedEventArgs<ProxyState>(prevState, state));
            }
        }

        /// <summary>
        /// Get the duration of dead and alive states, up to "last" points.
        /// </summary>
        private TimeSpan GetDuration(DateTime? start, DateTime? last)
        {
            if (!start.HasValue || !last.HasValue)
            {
                return TimeSpan.Zero;
            }
            return last.Value - start.Value;
        }
    }
}
