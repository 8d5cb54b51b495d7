/*
 * Response body pairing a user's SIP URI with its HA owner and an IsLocal flag.
 */
namespace TorroVo.RestServer.Model.Responses
{
    public class HaUserOwnerResponse
    {
        public string UserSipUri { get; set; }
        public string Owner { get; set; }
        public bool IsLocal { get; set; }
    }
}
