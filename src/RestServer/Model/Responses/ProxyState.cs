/*
 * Proxy status values; Unknown is zero, so it is the default.
 */
namespace TorroVo.RestServer.Model.Responses
{
    public enum ProxyState
    {
        Unknown,
        Up,
        Down,
    }
}
