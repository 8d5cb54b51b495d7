/*
 * Manages the outbound SIP proxy setup over REST under outboundProxies. The config GET and POST
 * read and write the primary, backup and check-period fields of SystemConfig. Writing also saves
 * the settings and restarts ProxyHaManager with them. The current and details actions read the
 * running ProxyHaManager, not the saved configuration, so they show which proxy is in use and the
 * state of each proxy.
 */
using System.Collections.Generic;
using System.Web.Http;
using TorroVo.Config;
using TorroVo.RestServer.Model.Requests;
using TorroVo.RestServer.Model.Responses;
using TorroVo.ProxyPlatform;
using AutoMapper;

namespace TorroVo.RestServer.Controllers
{
    [RoutePrefix("outboundProxies")]
    public class OutboundProxiesController : ControllerBase
    {
        public OutboundProxiesController(Application app) : base(app)
        {
        }

        [Route("config")]
        [HttpGet]
        public OutboundProxiesDto GetOutboundProxies()
        {
            // Values come back as stored in SystemConfig, in the same shape that the POST accepts.
            return new OutboundProxiesDto
            {
                PrimaryProxyHost = AppConfig.Instance.SystemConfig.outboundHost,
                PrimaryProxyPort = AppConfig.Instance.SystemConfig.outboundPort,

                BackupOutboundHostsList = AppConfig.Instance.SystemConfig.backupOutboundHostsList,
                BackupProxyHost = AppConfig.Instance.SystemConfig.backupOutboundHost,
                BackupProxyPort = AppConfig.Instance.SystemConfig.backupOutboundPort,
                CheckPeriodSeconds = AppConfig.Instance.SystemConfig.proxyCheckSeconds
            };
        }

        [Route("config")]
        [HttpPost]
        public void SetProxyOutboundProxies(OutboundProxiesDto proxiesInfo)
        {
            AppConfig.Instance.SystemConfig.outboundHost = proxiesInfo.PrimaryProxyHost;
            AppConfig.Instance.SystemConfig.outboundPort = proxiesInfo.PrimaryProxyPort;
            AppConfig.Instance.SystemConfig.backupOutboundHostsList = proxiesInfo.BackupOutboundHostsList;
            AppConfig.Instance.SystemConfig.backupOutboundHost = proxiesInfo.BackupProxyHost;
            AppConfig.Instance.SystemConfig.backupOutboundPort = proxiesInfo.BackupProxyPort;
            AppConfig.Instance.SystemConfig.proxyCheckSeconds = proxiesInfo.CheckPeriodSeconds;
            // Save comes before the restart, and Stop comes before Start, so the manager is
            // rebuilt from the posted DTO after the settings are stored.
            AppConfig.Instance.Save();
            _app.ProxyPlatform.ProxyHaManager.Stop();
            _app.ProxyPlatform.ProxyHaManager.Start(proxiesInfo);
        }

        [Route("current")]
        [HttpGet]
        public CurrentOutboudProxyResponse GetCurrentOutboundProxy()
        {
            ProxyHaManager pm = _app.ProxyPlatform.ProxyHaManager;
            // Host and port come from the active connection context. IsPrimary tells whether the
            // proxy in use is the primary one.
            return new CurrentOutboudProxyResponse
            {
                ProxyHost = pm.CurrentConnectionContext.Host,
                ProxyPort = pm.CurrentConnectionContext.Port,
                IsPrimary = pm.CurrentProxy.IsPrimary
            };
        }

        [Route("details")]
        [HttpGet]
        public List<OutboundProxyDetailsResponse> GetProxiesDetails()
        {
            var proxiesDetails = new List<OutboundProxyDetailsResponse>();
            // Each proxy in the manager's snapshot becomes one details entry, mapped by
            // AutoMapper.
            foreach (ProxyInfo proxyInfo in _app.ProxyPlatform.ProxyHaManager.GetProxiesSnapshot())
            {
                proxiesDetails.Add(Mapper.Map<ProxyInfo, OutboundProxyDetailsResponse>(proxyInfo));
            }
            return proxiesDetails;
        }
    }
}
