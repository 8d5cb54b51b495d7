/*
 * Request body naming one user by SIP URI and extension, which Mapping turns into a users-file
 * entry.
 */
namespace TorroVo.RestServer.Model.Requests
{
    public class UserDto
    {
        public string SipUri { get; set; }
        public string Extension { get; set; }
    }
}
