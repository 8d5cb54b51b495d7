/*
 * Request body for outbound proxy settings: a primary host and port, a backup host or host list
 * with its port, and a check period in seconds.
 */
namespace TorroVo.RestServer.Model.Requests
{
    public class OutboundProxiesDto
    {
        public string PrimaryProxyHost { get; set; }
        public int PrimaryProxyPort { get; set; }
        public string BackupOutboundHostsList { get; set; }
        public string BackupProxyHost { get; set; }
        public int BackupProxyPort { get; set; }
        public int CheckPeriodSeconds { get; set; }
    }
}
