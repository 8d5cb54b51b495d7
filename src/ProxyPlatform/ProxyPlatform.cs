/*
 * Runs the outbound proxy side on a server collaboration platform that listens on the configured
 * proxy port. The constructor builds the platform, then the proxy application endpoint, then a
 * high-availability manager bound to that endpoint's application endpoint, so their order matters.
 * Starting brings up the platform, validates the outbound proxy settings from configuration and
 * starts the manager, and only then starts the endpoint. Stopping shuts the platform down before
 * stopping the manager.
 */
using System.Net;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.Rtc.Collaboration;
using NLog;
using TorroVo.Config;
using TorroVo.LyncPlatform;
using TorroVo.RestServer.Model.Requests;
using TorroVo.RestServer.Model.Requests.Validators;

namespace TorroVo.ProxyPlatform
{
    internal class ProxyPlatform
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly Application _app;
        private readonly CollaborationPlatform _collaborationPlatform;
        private readonly ProxyHaManager _proxyHaManager;
        private readonly ProxyApplicationEndpoint _proxyApplicationEndpoint;

        public Application App { get { return _app; } }
        public CollaborationPlatform CollaborationPlatform { get { return _collaborationPlatform; } }
        public ProxyApplicationEndpoint ProxyApplicationEndpoint { get { return _proxyApplicationEndpoint; } }
        public ProxyHaManager ProxyHaManager { get { return _proxyHaManager; } }

        public ProxyPlatform(Application app)
        {
            _app = app;

            // get host entry on which to listen
            var localNetHost = Dns.GetHostEntry(string.Empty);
            // The local host's name from this lookup is the FQDN the platform settings use.
            var hostFQDN = localNetHost.HostName;

            var serverPlatformSettings = new ServerPlatformSettings(LyncPlatform.LyncPlatform.GetUserAgent(), hostFQDN, AppConfig.Instance.SystemConfig.proxyListenPort, null);
            _collaborationPlatform = new CollaborationPlatform(serverPlatformSettings);

            // Created after the platform is assigned, so this instance already carries it.
            _proxyApplicationEndpoint = new ProxyApplicationEndpoint(this);

            // Needs the endpoint's ApplicationEndpoint, so it must follow the endpoint's creation.
            _proxyHaManager = new ProxyHaManager(_proxyApplicationEndpoint.ApplicationEndpoint);
        }

        public async Task StartAsync()
        {
            log.Info(string.Format("Starting ProxyPlatform on port {0}", AppConfig.Instance.SystemConfig.proxyListenPort));

            await _collaborationPlatform.StartupAsync();

            // If the configured proxy settings fail validation, this throws and the endpoint is
            // never started.
            StartProxyHaManager();

            await _proxyApplicationEndpoint.StartAsync();
        }

        public async Task StopAsync()
        {
            if (_collaborationPlatform != null)
            {
                await _collaborationPlatform.ShutdownAsync();
            }

            // Runs only after the platform shutdown has completed.
            _proxyHaManager.Stop();
        }

        private void StartProxyHaManager()
        {
            var outboundProxies = new OutboundProxiesDto
            {
                PrimaryProxyHost = AppConfig.Instance.SystemConfig.outboundHost,
                PrimaryProxyPort = AppConfig.Instance.SystemConfig.outboundPort,
                BackupOutboundHostsList = AppConfig.Instance.SystemConfig.backupOutboundHostsList,
                BackupProxyHost = AppConfig.Instance.SystemConfig.backupOutboundHost,
                BackupProxyPort = AppConfig.Instance.SystemConfig.backupOutboundPort,
                CheckPeriodSeconds = AppConfig.Instance.SystemConfig.proxyCheckSeconds,
            };

            // ValidateAndThrow raises a ValidationException for invalid settings, so the manager
            // never starts with a bad configuration.
            new OutboundProxiesDtoValidator().ValidateAndThrow(outboundProxies);

            _proxyHaManager.Start(outboundProxies);
        }
    }
}
