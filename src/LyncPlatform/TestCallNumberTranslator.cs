/*
 * Translates the configured test call number. When a local user dials it, the target is the bot
 * SIP URI from that user's endpoint provisioning data. When a remote HA user dials it, the result
 * is a redirect to the owning server. Any other number is passed on to the next translator in the
 * chain.
 */
using System;
using System.Collections.Generic;
using Microsoft.Rtc.Collaboration.Presence;
using QmfUcmaApp;
using Microsoft.Rtc.Signaling;
using TorroVo.Config;

namespace TorroVo.LyncPlatform
{
    internal class TestCallNumberTranslator : IDialNumberTranslator
    {
        public bool TryTranslateNumber(LyncUserBase caller, string inputNumber, out string outputSipUri, out IEnumerable<SignalingHeader> headers, out string redirectUri)
        {
            outputSipUri = null;
            headers = null;
            redirectUri = null;

            // A null caller is rejected before the number is checked, so a null caller with an
            // empty number returns false instead of throwing.
            if (caller == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(inputNumber)) throw new ArgumentException("inputNumber");

            // Translate destination number from testCallNumber to the BotSipUri
            if (inputNumber == AppConfig.Instance.SystemConfig.testCallNumber)
            {
                // Only local users have a registered endpoint, so only local users can read
                // provisioning data. Remote users are cast to RemoteHaLyncUser, which LyncPlatform
                // creates for every non-local user.
                if (caller.IslocalUser)
                {
                    var pd = ((LyncUser)caller).UserEndpoint.GetProvisioningData();
                    outputSipUri = pd?.ServerConfiguration?.Properties?["botSipUriForTestCall"];
                }
                else
                {
                    var remoteUser = (RemoteHaLyncUser)caller;
                    redirectUri = remoteUser.GetUserOwnerRedirectUri();
                }

                // A match ends the translator chain whichever branch ran, even if the provisioning
                // property gave no bot URI.
                return true;
            }

            return false;
        }
    }
}
