namespace TorroVo.ProxyPlatform
{
    using Microsoft.Rtc.Collaboration;
    using Microsoft.Rtc.Signaling;
    using RestServer.Model.Requests;
    using WorkerRoles;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Timers;

    /// <summary>
    /// Manages outbound proxy HA platform.
    /// Listens to proxy alive
    /// </summary>
    internal class ProxyHaManager
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private ApplicationEndpoint _applicationEndpoint;
        private int _checkPeriodSeconds;
        private readonly Timer _timer;
        private readonly List<ProxyInfo> _proxies;
        private ProxyInfo _currentProxy;
        private ConnectionContext _currentConnectionContext;

        public ConnectionContext CurrentConnectionContext
        {
            get { return _currentConnectionContext; }
        }

        public ProxyInfo CurrentProxy
        {
            get { return _currentProxy; }
        }

        /// <summary>
        /// Live Proxy changed
        /// </summary>
        public event EventHandler<StateChangedEventArgs<ConnectionContext>> LiveProxyChanged;

        private object _syncRoot = new object();

        /// <summary>
        /// Create a new proxy state manager
        /// </summary>
        public ProxyHaManager(ApplicationEndpoint applicationEndpoint)
        {
            if (applicationEndpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }
            applicationEndpoint.StateChanged += EndpointStateChanged;
            if (applicationEndpoint.State == LocalEndpointState.Terminated)
            {
                applicationEndpoint.StateChanged -= EndpointStateChanged;
                throw new InvalidOperationException("endpoint is already terminated");
            }
            _applicationEndpoint = applicationEndpoint;
            _proxies = new List<ProxyInfo>();
            _timer = new Timer { AutoReset = false };
            _timer.Elapsed += TimerExpired;
        }

        /// <summary>
        /// Starts proxy platform
        /// </summary>
        public void Start(OutboundProxiesDto proxiesInfo)
        {
            if (_applicationEndpoint.State == LocalEndpointState.Terminated)
            {
                throw new InvalidOperationException("endpoint is already terminated");
            }
            InitProxyInfo(proxiesInfo);

            // proxy HA check must be enabled (check period must be non-zero) and
            // HA check only makes sense if we have backup proxy
            if (_proxies.Count > 1 && _checkPeriodSeconds != 0)
            {
                try
                {
                    CheckProxiesAsync().ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            log.Warn(t.Exception, "Error checking proxies");
                        }
                    });
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Error starting proxies check. Not restarting timer");
                }
            }
        }

        /// <summary>
        /// Stops proxy platform
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
            lock (_syncRoot)
            {
                foreach (ProxyInfo proxy in _proxies)
                {
                    proxy.ProxyStateChanged -= ProxyStateChanged;
                }
                _proxies.Clear();
            }
        }

        /// <summary>
        /// Initializes proxy information
        /// </summary>
        private void InitProxyInfo(OutboundProxiesDto proxiesInfo)
        {
            if (proxiesInfo.CheckPeriodSeconds == 0)
            {
                log.Info("Proxy HA check is disabled because check period is zero");
            }
            ProxyInfo proxy = new ProxyInfo(proxiesInfo.PrimaryProxyHost, proxiesInfo.PrimaryProxyPort, true);
            proxy.ProxyStateChanged += ProxyStateChanged;
            _proxies.Add(proxy);

            // primary proxy is assumed to be alive at start, to establish existing outbound call paths
            _currentProxy = proxy;
            SetActiveProxy(proxy.ConnectionContext);

            if (!string.IsNullOrEmpty(proxiesInfo.BackupOutboundHostsList))
            {
                string[] outboundHosts = proxiesInfo.BackupOutboundHostsList.Split(',').Select(x => x.Trim()).ToArray();
                foreach (string h in outboundHosts)
                {
                    string[] parts = h.Split(':');
                    proxy = new ProxyInfo(parts[0], int.Parse(parts[1]), false);
                    proxy.ProxyStateChanged += ProxyStateChanged;
                    _proxies.Add(proxy);
                }
            }

            // If the backup hosts list is empty, use the single backup proxy, if configured
            else if (!string.IsNullOrEmpty(proxiesInfo.BackupProxyHost) && proxiesInfo.BackupProxyPort != 0)
            {
                proxy = new ProxyInfo(proxiesInfo.BackupProxyHost, proxiesInfo.BackupProxyPort, false);
                proxy.ProxyStateChanged += ProxyStateChanged;
                _proxies.Add(proxy);
            }
            _checkPeriodSeconds = proxiesInfo.CheckPeriodSeconds;
        }

        /// <summary>
        /// Updates current endpoint with new outbound proxy information
        /// </summary>
        private void SetActiveProxy(ConnectionContext proxy)
        {
            log.Info($"Setting outbound proxy '{proxy.Host}:{proxy.Port}'");
            _currentConnectionContext = proxy;
            _applicationEndpoint.SetProxyInformation(proxy);
        }

        /// <summary>
        /// Gets a snapshot of active proxies
        /// </summary>
        public List<ProxyInfo> GetProxiesSnapshot()
        {
            return new List<ProxyInfo>(_proxies);
        }

        /// <summary>
        /// Proxy state changed
        /// </summary>
        private void ProxyStateChanged(object sender, StateChangedEventArgs<TorroVo.RestServer.Model.Responses.ProxyState> e)
        {
            ProxyInfo proxy = sender as ProxyInfo;
            log.Log(e.State == TorroVo.RestServer.Model.Responses.ProxyState.Up ? NLog.LogLevel.Info : NLog.LogLevel.Warn,
                $"Proxy '{proxy.Host}:{proxy.Port}' state changed '{e.PreviousState}' --> '{e.State}'");
        }

        /// <summary>
        /// Endpoint state changed
        /// </summary>
        private void EndpointStateChanged(object sender, LocalEndpointStateChangedEventArgs e)
        {
            if (e.State == LocalEndpointState.Terminated)
            {
                Stop();
                (sender as LocalEndpoint).StateChanged -= EndpointStateChanged;
            }
        }

        /// <summary>
        /// Timer expired, check proxies
        /// </summary>
        private void TimerExpired(object sender, EventArgs e)
        {
            try
            {
                CheckProxiesAsync().ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        log.Warn(t.Exception, "Error checking proxies");
                    }
                });
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Error starting proxies check. Not restarting timer");
            }
        }

        /// <summary>
        /// Update state and raise events
        /// </summary>
        private void UpdateStateAndRaiseEvent(ProxyInfo aliveProxyInfo)
        {
            ProxyInfo prevProxy = _currentProxy;
            if (prevProxy == aliveProxyInfo)
            {
                // no changes (same proxy is alive)
                return;
            }

            _currentProxy = aliveProxyInfo;
            lock (_syncRoot)
            {
                SetActiveProxy(aliveProxyInfo.ConnectionContext);
            }

            log.Info("Current proxy changed '{0}:{1}' --> '{2}:{3}'", prevProxy.ConnectionContext.Host, prevProxy.ConnectionContext.Port, aliveProxyInfo.ConnectionContext.Host, aliveProxyInfo.ConnectionContext.Port);

            LiveProxyChanged?.Invoke(this, new StateChangedEventArgs<ConnectionContext>(prevProxy.ConnectionContext, aliveProxyInfo.ConnectionContext));
        }

        /// <summary>
        /// Check proxy state (Alive or Dead) using a OPTIONS request.
        /// Proxies are checked in order and the first one that replies becomes the current proxy.
        /// Afterwards the timer is restarted if the check period is non-zero.
        /// </summary>
        private async Task CheckProxiesAsync()
        {
            ProxyInfo[] proxies;
            lock (_syncRoot)
                proxies = _proxies.ToArray();
            foreach (ProxyInfo proxy in proxies)
            {
                // use the first proxy that replies, try the next one if it didn't
                if (await CheckProxyAsync(proxy))
                {
                    UpdateStateAndRaiseEvent(proxy);
                    break;
                }
            }
            if (_checkPeriodSeconds != 0)
            {
                _timer.Interval = _checkPeriodSeconds * 1000;
                _timer.Start();
            }
            else
            {
                log.Info("Proxy HA check is disabled because check period is zero");
            }
        }

        /// <summary>
        /// Check proxy and update state
        /// </summary>
        private async Task<bool> CheckProxyAsync(ProxyInfo proxy)
        {
            if (_applicationEndpoint == null)
            {
                throw new InvalidOperationException("Cannot check proxy. Endpoint is null");
            }

            SendMessageOptions smOptions = new SendMessageOptions { ConnectionContext = proxy.ConnectionContext };
            bool success = false;
            try
            {
                await _applicationEndpoint.InnerEndpoint.SendMessageAsync(MessageType.Options, proxy.RealTimeAddress, smOptions);
                success = true;
            }
            catch
            {
                // ignored
            }
            proxy.Update(success);
            return success;
        }
    }
}
