/*
 * The catch-all dial translator, run last in LyncPlatform's chain. It first checks the
 * allowUserDial setting, then tries to map the number to a known user's SIP URI by extension.
 * Failing that, a local caller's number is rewritten with the first normalization rule from that
 * caller's endpoint location profile that matches, producing a tel: URI. A remote HA caller is
 * always answered with a redirect to its owning server.
 */
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using NLog;
using QmfUcmaApp;
using Microsoft.Rtc.Collaboration.Presence;
using Microsoft.Rtc.Signaling;
using TorroVo.Config;

namespace TorroVo.LyncPlatform
{
    internal class DefaultNumberNormalizer : IDialNumberTranslator
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly LyncPlatform _lyncPlatform;

        public DefaultNumberNormalizer(LyncPlatform lyncPlatform)
        {
            if (lyncPlatform == null) throw new ArgumentNullException("lyncPlatform");
            _lyncPlatform = lyncPlatform;
        }

        public bool TryTranslateNumber(LyncUserBase caller, string inputNumber, out string outputSipUri, out IEnumerable<SignalingHeader> headers, out string redirectUri)
        {
            outputSipUri = null;
            headers = null;
            redirectUri = null;

            if (caller == null) return false;

            if (String.IsNullOrEmpty(inputNumber)) throw new ArgumentException("inputNumber");

            // This gate applies before any lookup, so with dialling disabled even internal
            // extensions are not translated.
            if (AppConfig.Instance.SystemConfig.allowUserDial == false)
            {
                log.Warn("Not translating '" + caller.SipUri + "' --> '" + inputNumber + "' because 'allowUserDial' is not enabled");
                return false;
            }

            // Try to resolve destination number to local user sipUri
            LyncUserBase lyncUserBase;
            // The number is looked up against every user's extension and SIP URI keys, for local
            // and remote callers alike. For example, "1234" gives the SIP URI of whichever user
            // lists extension 1234.
            if (_lyncPlatform.LyncUsersDict.TryGetUser(inputNumber, out lyncUserBase))
            {
                outputSipUri = lyncUserBase.SipUri;
                log.Info("Translating '" + caller.SipUri + "' destination extension'" + inputNumber + "' to user '" + lyncUserBase.SipUri + "'");
                return true;
            }

            // Try to normalize number using normalization rules (if not a known user)
            // First get rules source, after resolve redirectRouteUri (if available)

            if (caller.IslocalUser)
            {
                var collection = ((LyncUser)caller).UserEndpoint.GetProvisioningData()?.LocationProfileConfiguration?.NormalizationRules;
                if (collection == null)
                {
                    return false;
                }

                // Rules are tried in provisioning order, and the first one that matches wins.
                foreach (var normalizationRule in collection)
                {
                    // use regular expression pattern and replacement values
                    var normalizedNumber = Regex.Replace(inputNumber, normalizationRule.Pattern, normalizationRule.Translation);
                    // Regex.Replace returns the input instance itself when the pattern does not
                    // match, so a reference check tells matched from unmatched. For example,
                    // pattern ^(\d{4})$ with translation +4420$1 turns "1234" into
                    // "tel:+44201234". A rule that matches but rewrites to identical text still
                    // counts as a match.
                    if (!ReferenceEquals(inputNumber, normalizedNumber))
                    {
                        outputSipUri = "tel:" + normalizedNumber;
                        return true;
                    }
                }
                return false;
            }

            // Any caller that is not local was created as RemoteHaLyncUser. This path always
            // returns true, so nothing placed after this translator would be reached for remote
            // callers.
            var remoteUser = (RemoteHaLyncUser)caller;
            redirectUri = remoteUser.GetUserOwnerRedirectUri();
            return true;
        }
    }
}
