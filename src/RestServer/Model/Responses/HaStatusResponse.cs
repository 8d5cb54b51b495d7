/*
 * Response body for this node's HA state: whether it is active, its id, send period in seconds,
 * updates sent and one HaEntryResponse per remote peer.
 */
namespace TorroVo.RestServer.Model.Responses
{
    public class HaStatusResponse
    {
        public bool IsActive { get; set; }
        public string Id { get; set; }
        public int UpdateSendPeriodSeconds{ get; set; }
        public int UpdatesSent { get; set; }
        public HaEntryResponse[] RemoteHaEntries { get; set; }
    }
}
