/*
 * Adds a syslog log target at startup only when the system configuration turns syslog forwarding
 * on; otherwise logging is left unchanged.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Syslog;

namespace TorroVo.Util
{
	internal static partial class NlogUtils
	{
		static readonly Logger log = LogManager.GetCurrentClassLogger();

		// Create syslog target only if explicitly enabled in config
		public static void InitSyslogTarget()
		{
			if (Config.AppConfig.Instance.SystemConfig.syslogEnabled)
				ConfigureSyslogTarget();
		}

	}
}
