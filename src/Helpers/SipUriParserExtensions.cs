using System;
using Microsoft.Rtc.Signaling;

namespace TorroVo.Helpers
{
    internal static class SipUriParserExtensions
    {
        /// <summary>
        /// True for a tel: URI, or a sip: URI with user=phone.
        /// </summary>
        public static bool IsPhoneUri(this SipUriParser sipUriParser)
        {
            return string.Equals(sipUriParser.Scheme, "tel", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(sipUriParser.UserParameter, "phone", StringComparison.OrdinalIgnoreCase);
        }
    }
}
