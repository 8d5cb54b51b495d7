/*
 * Exposes the system configuration over REST under appConfig: it can read every property, set one
 * value, set the three syslog values or restore defaults. The setters write through
 * AppConfig.Instance.SystemConfig and then call Save, so changes are stored before the request
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using TorroVo.Config;
using TorroVo.LyncPlatform;
using TorroVo.Util;

namespace TorroVo.RestServer.Controllers
{
    [RoutePrefix("appConfig")]
    public class AppConfigController : ControllerBase
    {
        public AppConfigController(Application app) : base(app)
        {
        }

        [Route("")]
        [HttpGet]
        public Dictionary<string, Object> GetAll()
        {
            var properties = AppConfig.Instance.SystemConfig.ElementInformation.Properties;

            Dictionary<string, Object> result = new Dictionary<string, Object>();
            // Each configuration property becomes one dictionary entry keyed by its name, so the
            // JSON response is a flat name-to-value object.
            foreach (PropertyInformation property in properties)
            {
                result.Add(property.Name, property.Value);
            }
            return result;
        }

        [Route("setVal")]
        [HttpPost]
        public void SetSystemVal(string name, string value)
        {
            AppConfig.Instance.SystemConfig.SetSingleSystemConfigData(name, value);
            AppConfig.Instance.Save();
        }

        [Route("syslog")]
        [HttpPost]
        public void SetSyslog(bool enabled, string server="127.0.0.1", int port=514)
        {
            // All three syslog values are set before a single Save, and the syslog target is
            // reconfigured only after they are saved.
            AppConfig.Instance.SystemConfig.SetSingleSystemConfigData(SystemConfig.SyslogEnabledName, enabled);
            AppConfig.Instance.SystemConfig.SetSingleSystemConfigData(SystemConfig.SyslogServerName, server);
            AppConfig.Instance.SystemConfig.SetSingleSystemConfigData(SystemConfig.SyslogPortName, port);
            AppConfig.Instance.Save();
            NlogUtils.ConfigureSyslogTarget();
        }

        [Route("restoreDefaults")]
        [HttpPost]
        public void RestoreDefaults()
        {
            // Unlike the setters above, no Save or other step follows this call here.
            AppConfig.Instance.SystemConfig.RestoreDefaults();
        }
    }
}
