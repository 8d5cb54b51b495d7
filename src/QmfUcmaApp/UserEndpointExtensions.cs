using System;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.Presence;
using NLog;
using TorroVo;

namespace QmfUcmaApp
{
    internal static class UserEndpointExtensions
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The endpoint's provisioning data from the server, or null when it can't be had.
        /// </summary>
        public static ProvisioningData GetProvisioningData(this UserEndpoint userEndpoint)
        {
            try
            {
                return userEndpoint.GetProvisioningDataAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                log.Warn(ex, $"Failed to get provisioning data of '{userEndpoint.OwnerUri}'");
                return null;
            }
        }
    }
}
