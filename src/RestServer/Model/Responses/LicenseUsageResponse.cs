/*
 * Response body for license state, filled by Mapping from LicenseManager. AutoMapper's startup
 * validation requires each property here to have a matching source member.
 */
using System;

namespace TorroVo.RestServer.Model.Responses
{
    public class LicenseUsageResponse
    {
        public bool IsTrialLicense { get; set; }
        public int MaxLicensedUsers { get; set; }
        public int CurrentLicensedUsers { get; set; }
        public DateTime LicenseExpiration { get; set; }
    }
}
