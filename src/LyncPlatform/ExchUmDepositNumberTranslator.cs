/*
 * Turns a dialled number of the form deposit prefix plus a user's number into that user's
 * voicemail SIP URI, so the call leaves a message for that user. The target user is found in the
 * platform's user dictionary. Headers and redirectUri are always returned null.
 */
using Microsoft.Rtc.Signaling;
using System;
using System.Collections.Generic;
using TorroVo.Config;

namespace TorroVo.LyncPlatform
{
    /// <summary>
    /// IDialNumberTranslator implementation tailored for ExUM DEPOSIT destination.
    /// </summary>
    class ExchUmDepositNumberTranslator : IDialNumberTranslator
    {
        private readonly LyncPlatform _lyncPlatform;

        public ExchUmDepositNumberTranslator(LyncPlatform lyncPlatform)
        {
            _lyncPlatform = lyncPlatform ?? throw new ArgumentNullException("lyncPlatform");
        }

        /// <summary>
        /// translates desination number to destination sip uri that represents the destination UM endpoint.
        /// </summary>
        public bool TryTranslateNumber(LyncUserBase caller, string inputNumber, out string outputSipUri, out IEnumerable<SignalingHeader> headers, out string redirectUri)
        {
            if (string.IsNullOrEmpty(inputNumber))
            {
                throw new ArgumentException("inputNumber");
            }

            outputSipUri = null;
            headers = null;
            redirectUri = null;

            var depositPrefix = AppConfig.Instance.SystemConfig.exchUmDepositPrefix;

            // For example, with a prefix of "55", the input "551234" looks up "1234". The input
            // "55" alone leaves an empty number and returns false.
            if (inputNumber.StartsWith(depositPrefix))
            {
                var userNumStr = inputNumber.Substring(depositPrefix.Length);

                LyncUserBase targetUser;
                if (userNumStr.Length > 0 && _lyncPlatform.LyncUsersDict.TryGetUser(userNumStr, out targetUser))
                {
                    var sipUri = new SipUriParser(targetUser.SipUri);                    
                    // The target's own SIP URI is reused, with the opaque parameter set so that
                    // the URI addresses that user's voicemail.
                    sipUri.OpaqueUriParameter = "app:voicemail";

                    // The extra URI parameter is added only when disableExchMissedCalls is
                    // configured.
                    if (AppConfig.Instance.SystemConfig.disableExchMissedCalls)
                    {
                        // Don't record/count this as a missed call on Exchange server
                        sipUri.AddParameter(new SipUriParameter("local-resource-path", "voicememo"));
                    }

                    outputSipUri = sipUri.ToString();
                    return true;
                }
            }

            // Reached when the prefix does not match or the remaining number finds no user.
            return false;
        }
    }
}
