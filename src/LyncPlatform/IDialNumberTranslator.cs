using System.Collections.Generic;
using Microsoft.Rtc.Signaling;

namespace TorroVo.LyncPlatform
{
    /// <summary>
    /// Interface allows to plug-in different translation mechanisms
    /// </summary>
    interface IDialNumberTranslator
    {
        bool TryTranslateNumber(LyncUserBase caller, string inputNumber, out string outputSipUri, out IEnumerable<SignalingHeader> headers, out string redirectUri);
    }
}
