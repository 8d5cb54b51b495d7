/*
 * Response body carrying the application version and the UCMA version as strings.
 */
namespace TorroVo.RestServer.Model.Responses
{
    public class VersionResponse
    {
        public string ApplicationVersion { get; set; }
        public string UcmaVersion { get; set; }
    }
}
