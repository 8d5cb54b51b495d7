/*
 * Stand-in for the NLog.Targets.Syslog package, which no registry serves here. It hands each log
 * event to NLog's own network target as one syslog (RFC 3164) message; the caller sets Address,
 * for example "udp://127.0.0.1:514".
 */
using System;
using System.Globalization;
using System.Text;

namespace NLog.Targets.Syslog
{
    [Target("Syslog")]
    public class SyslogTarget : NetworkTarget
    {
        private const int UserFacility = 1;

        public SyslogTarget()
        {
            Layout = "${processname}: ${level:uppercase=true} ${logger} ${message}${onexception: ${exception}}";
        }

        protected override byte[] GetBytesToWrite(LogEventInfo logEvent)
        {
            int priority = UserFacility * 8 + Severity(logEvent.Level);
            // RFC 3164 pads a one-digit day with a space: "Dec  8 14:03:00"
            var time = logEvent.TimeStamp;
            string timestamp = string.Format(CultureInfo.InvariantCulture, "{0:MMM} {1,2} {0:HH:mm:ss}", time, time.Day);
            string message = $"<{priority}>{timestamp} {Environment.MachineName} {RenderLogEvent(Layout, logEvent)}";
            return Encoding.UTF8.GetBytes(message);
        }

        private static int Severity(LogLevel level)
        {
            if (level == LogLevel.Fatal) return 2;
            if (level == LogLevel.Error) return 3;
            if (level == LogLevel.Warn) return 4;
            if (level == LogLevel.Info) return 6;
            return 7;
        }
    }
}
