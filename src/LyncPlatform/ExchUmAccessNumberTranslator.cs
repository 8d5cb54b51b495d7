/*
 * Turns the configured voicemail access number into the caller's own voicemail URI, and can add a
 * header that skips the PIN prompt. Any other number returns false.
 */
using Microsoft.Rtc.Signaling;
using System;
using System.Collections.Generic;
using TorroVo.Config;

namespace TorroVo.LyncPlatform
{
    /// <summary>
    /// IDialNumberTranslator implementation tailored for ExUM access.
    /// </summary>
    class ExchUmAccessNumberTranslator : IDialNumberTranslator
    {
        /// <summary>
        /// translates desination number to destination sip uri that represents the destination UM endpoint.
        /// </summary>
        public bool TryTranslateNumber(LyncUserBase caller, string inputNumber, out string outputSipUri, out IEnumerable<SignalingHeader> headers, out string redirectUri)
        {
            outputSipUri = null;
            headers = null;
            redirectUri = null;

            // A null caller returns false before the input is checked, so it never throws even for
            // an empty number.
            if (caller == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(inputNumber))
            {
                throw new ArgumentException("inputNumber");
            }

            if (inputNumber == AppConfig.Instance.SystemConfig.exchUmNumber)
            {
                // Local users take the voicemail URI from their own endpoint; other callers get
                // their parsed SIP URI with the opaque voicemail parameter, and an unparsable URI
                // returns false.
                if (caller.IslocalUser)
                {
                    var lyncUser = (LyncUser)caller;
                    outputSipUri = lyncUser.UserEndpoint.OwnerVoicemailUri;
                }
                else
                {
                    SipUriParser sipUri;
                    if (!SipUriParser.TryParse(caller.SipUri, out sipUri))
                    {
                        return false;
                    }
                    sipUri.OpaqueUriParameter = "app:voicemail";
                    outputSipUri = sipUri.ToString();
                }

                // The header is attached only on a successful match, never on a false result.
                if (AppConfig.Instance.SystemConfig.exchUmNoPin)
                {
                    headers = new[] { new SignalingHeader("Ms-Exchange-Command", "skip-pin") };
                }

                return true;
            }

            return false;
        }
    }
}
