/*
 * Response body for the outbound proxy in use, with a flag telling whether it is the primary.
 */
namespace TorroVo.RestServer.Model.Responses
{
    public class CurrentOutboudProxyResponse
    {
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public bool IsPrimary { get; set; }
    }
}
