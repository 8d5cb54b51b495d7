/*
 * Derives a per-machine identifier by hashing part of an Ethernet MAC address together with this
 * computer's Active Directory object GUID, and mixes that identifier into the key that checks
 * signed license tokens. ReadLicenseFile and WriteLicenseFile both go through GetLicenseInfo, so a
 * token is written only after it decodes and verifies against this machine. Each verification
 * repeats the network and directory lookups.
 */
using System;
using JWT;
using NLog;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using TorroVo.Config;

namespace TorroVo.License
{
    /// <summary>
    /// This class is responsible for creation of machine-dependent ID
    /// and read/write license file
    /// </summary>
    public static class LicenseHelper
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public const string LicenseFileName = "license.dat";

        public static string GetMachineId()
        {
            // Sorting by the address text makes the choice independent of enumeration order, e.g.
            // 001122334455 is picked before 00AABB000000.
            var physicalAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .Select(x => x.GetPhysicalAddress())
                .OrderBy(x => x.ToString())
                .FirstOrDefault();
            byte[] macDigits = physicalAddress.GetAddressBytes();

            var adComputersContainerName = AppConfig.Instance.SystemConfig.adComputersContainerName;
            var adDomainName = AppConfig.Instance.SystemConfig.adDomainName;

            PrincipalContext pcContext;
            // An empty container name means the current domain's default context; a domain name
            // takes effect only together with a container name.
            if (string.IsNullOrEmpty(adComputersContainerName))
            {
                pcContext = new PrincipalContext(ContextType.Domain);
            }
            else
            {
                log.Info($"Using non-default Computers container name '{adComputersContainerName}'");
                if (string.IsNullOrEmpty(adDomainName))
                {
                    pcContext = new PrincipalContext(ContextType.Domain, null, adComputersContainerName);
                }
                else
                {
                    log.Info($"Using non-default Computers domain name '{adDomainName}'");
                    pcContext = new PrincipalContext(ContextType.Domain, adDomainName, adComputersContainerName);
                }
            }

            byte[] adGuid;

            using (pcContext)
            {
                // Looks up this computer by its machine name; if the directory has no match, no ID
                // can be built.
                ComputerPrincipal computer = ComputerPrincipal.FindByIdentity(pcContext, Environment.MachineName);
                if (computer == null)
                {
                    throw new ApplicationException("Cannot get MachineId");
                }

                using (computer)
                {
                    adGuid = computer.Guid.Value.ToByteArray();
                }
            }

            using (SHA1 sha1 = new SHA1Managed())
            {
                // Hash input order is MAC bytes 0 to 2, then the 16 GUID bytes, then MAC bytes 3
                // to 5, so changing this order changes every machine ID.
                sha1.TransformBlock(macDigits, 0, 3, macDigits, 0);
                sha1.TransformBlock(adGuid, 0, adGuid.Length, adGuid, 0);

                sha1.TransformFinalBlock(macDigits, 3, 3);

                // Build the final string by converting each byte
                // into hex and appending it to a StringBuilder
                string digest = string.Join(string.Empty, sha1.Hash.Select(b => b.ToString("x2")));
                // SHA-1 yields 20 bytes, so the ID is 40 lowercase hex characters.
                return digest;
            }
        }

        public static Dictionary<string, object> ReadLicenseFile()
        {
            var jwtToken = File.ReadAllText(LicenseFileName);

            return GetLicenseInfo(jwtToken);
        }

        private static Dictionary<string, object> GetLicenseInfo(string jwtToken)
        {
            if (string.IsNullOrEmpty(jwtToken))
            {
                throw new ArgumentException(nameof(jwtToken));
            }

            var secretBytes = new List<byte>(Convert.FromBase64String("UExBQ0VITER7"));
            secretBytes.AddRange(Convert.FromBase64String("MH16"));
            var bytes = secretBytes.ToArray();
            // The decoded bytes act as a format string into which the machine ID plus "z" is
            // substituted, so the resulting key differs per machine.
            string secret = string.Format(Encoding.UTF8.GetString(bytes), GetMachineId() + "z");

            // The true argument makes the JWT library verify the signature, so a token signed for
            // another machine's key throws here.
            return JWT.JsonWebToken.DecodeToObject<Dictionary<string, object>>(jwtToken, secret, true);
        }

        public static void WriteLicenseFile(string licenseString)
        {
            if (string.IsNullOrEmpty(licenseString))
            {
                throw new ArgumentException(nameof(licenseString));
            }

            try
            {
                // Decoding is only a check; its result is discarded, and any failure is wrapped as
                // "Invalid license", leaving the existing file untouched.
                GetLicenseInfo(licenseString);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Invalid license", ex);
            }

            // Written under the relative name, so it lands in the process's current directory, the
            // same place ReadLicenseFile reads from.
            File.WriteAllText(LicenseFileName, licenseString);
        }
    }
}
