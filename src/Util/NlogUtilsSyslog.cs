using NLog;
using NLog.Config;
using NLog.Targets.Syslog;

namespace TorroVo.Util
{
	internal static partial class NlogUtils
	{
		private const string SyslogTargetName = "syslog";

		/// <summary>
		/// Replaces the syslog target by one that sends every log event to syslogServer:syslogPort,
		/// or only removes it when syslogEnabled is false.
		/// </summary>
		public static void ConfigureSyslogTarget()
		{
			var systemConfig = Config.AppConfig.Instance.SystemConfig;
			var configuration = LogManager.Configuration ?? new LoggingConfiguration();
			configuration.RemoveTarget(SyslogTargetName);

			if (systemConfig.syslogEnabled)
			{
				var target = new SyslogTarget
				{
					Name = SyslogTargetName,
					Address = $"udp://{systemConfig.syslogServer}:{systemConfig.syslogPort}"
				};
				configuration.AddRule(LogLevel.Trace, LogLevel.Fatal, target);
			}

			LogManager.Configuration = configuration;
			log.Info($"Syslog target {(systemConfig.syslogEnabled ? "sends to " + systemConfig.syslogServer + ":" + systemConfig.syslogPort : "is off")}");
		}
	}
}
