/*
 * The two directions a relayed call can run, numbered from zero.
 */
namespace TorroVo.MediaRelay
{
    enum MediaRelayCallDirection
    {
        LyncToProxy = 0,
        ProxyToLync,
    }

}
