/*
 * Defines the "System" configuration section that AppConfig loads, exposing each setting as a
 * typed property backed by the base ConfigurationElement indexer under a fixed attribute name.
 * Every setting is optional and falls back to the DefaultValue in its attribute when the file
 * omits it. The validator attributes on syslogServer, syslogPort and proxyCheckSeconds are what
 * the base constructor collects for CustomConfigurationSection.Validate, and ValidIp4Address is
 * the callback behind the IPv4 check.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

namespace TorroVo.Config
{
    class SystemConfig : CustomConfigurationSection
    {
        /// <summary>
        /// Public constant reused as outboundHost's DefaultValue; comparing against it shows
        /// whether the host still holds its default.
        /// </summary>
        public const string DefaultShouldChangeOutboundHost = "localhost";
        #region Configuration Property Names

        /// <summary>
        /// Each constant is the XML attribute name of one setting and is used both in the
        /// ConfigurationProperty attribute and in the indexer, so renaming one changes what the
        /// file must contain.
        /// </summary>
        const string s_outboundHost = "outboundHost";
        const string s_OutboundPort = "outboundPort";
        const string s_backupOutboundHost = "backupOutboundHost";
        const string s_backupOutboundPort = "backupOutboundPort";
        const string s_backupOutboundHostsList = "backupOutboundHostsList";
        const string s_proxyListenPort = "proxyListenPort";
        const string s_restServerListeningUrl = "restServerListeningUrl";
        const string s_usersFileName = "usersFileName";

        /// <summary>
        /// Unlike the other names these three are public, so code outside the class can address the
        /// syslog settings by attribute name.
        /// </summary>
        public const string SyslogEnabledName = "syslogEnabled";
        public const string SyslogServerName = "syslogServer";
        public const string SyslogPortName = "syslogPort";

        const string s_ignoreRedundantExchMwi = "ignoreRedundantExchMwi";
        const string s_notificationInSubscribeResponseSupported = "notificationInSubscribeResponseSupported";
        const string s_uaRegexAcceptFrom = "uaRegexAcceptFrom";
        const string s_uaDeclineCode = "uaDeclineCode";
        const string s_exchUmNumber = "exchUmNumber";
        const string s_exchUmNoPin = "exchUmNoPin";
        const string s_exchUmDepositPrefix = "exchUmDepositPrefix";
        const string s_testCallNumber = "testCallNumber";
        const string s_allowUserDial = "allowUserDial";
        const string s_useOutcallUserEndpoint = "useOutcallUserEndpoint";
        const string s_sipDefaultDomain = "sipDefaultDomain";
        const string s_disableExchMissedCalls = "disableExchMissedCalls";

        const string s_haMulticastIpAddress = "haMulticastIpAddress";
        const string s_haMulticastPort = "haMulticastPort";
        const string s_haAliveSendPeriodSeconds = "haAliveSendPeriodSeconds";

        const string s_proxyCheckSeconds = "proxyCheckSeconds";

        const string s_forceRegisterHost = "forceRegisterHost";
        const string s_forceRegisterPort = "forceRegisterPort";

        const string s_adComputersContainerName = "adComputersContainerName";
        const string s_adDomainName = "adDomainName";
        #endregion

        /// <summary>
        /// The getter casts the indexer result, which holds the parsed value, or the DefaultValue
        /// when the attribute is absent.
        /// </summary>
        [ConfigurationProperty(s_outboundHost, IsRequired = false, DefaultValue = DefaultShouldChangeOutboundHost)]
        public string outboundHost
        {
            get {  return (string)this[s_outboundHost]; }
            set { this[s_outboundHost] = value; }
        }

        /// <summary>
        /// The framework converts the attribute text to int when the section is read, so a
        /// non-numeric value fails there, and AppConfig.Refresh logs that as fatal and rethrows.
        /// </summary>
        [ConfigurationProperty(s_OutboundPort, IsRequired = false, DefaultValue = 5060)]
        public int outboundPort
        {
            get { return (int)this[s_OutboundPort]; }
            set { this[s_OutboundPort] = value; }
        }

        [ConfigurationProperty(s_backupOutboundHost, IsRequired = false, DefaultValue = "")]
        public string backupOutboundHost
        {
            get { return (string)this[s_backupOutboundHost]; }
            set { this[s_backupOutboundHost] = value; }
        }

        /// <summary>
        /// Defaults to 0 alongside an empty backup host, so an unconfigured backup reads as host ""
        /// and port 0.
        /// </summary>
        [ConfigurationProperty(s_backupOutboundPort, IsRequired = false, DefaultValue = 0)]
        public int backupOutboundPort
        {
            get { return (int)this[s_backupOutboundPort]; }
            set { this[s_backupOutboundPort] = value; }
        }

        /// <summary>
        /// Held as one raw string; this class does not split or check it.
        /// </summary>
        [ConfigurationProperty(s_backupOutboundHostsList, IsRequired = false, DefaultValue = "")] 
        public string backupOutboundHostsList
        {
            get { return (string)this[s_backupOutboundHostsList]; }
            set { this[s_backupOutboundHostsList] = value; }
        }

        /// <summary>
        /// There is no validator here, unlike syslogPort, so any int, including 0 or a negative
        /// number, passes the section.
        /// </summary>
        [ConfigurationProperty(s_proxyListenPort, IsRequired = false, DefaultValue = 5070)]
        public int proxyListenPort
        {
            get { return (int)this[s_proxyListenPort]; }
            set { this[s_proxyListenPort] = value; }
        }

        /// <summary>
        /// The URL text is stored as written; nothing in this class parses it.
        /// </summary>
        [ConfigurationProperty(s_restServerListeningUrl, IsRequired = false, DefaultValue = "http://127.0.0.1:9999/")]
        public string restServerListeningUrl
        {
            get { return (string)this[s_restServerListeningUrl]; }
            set { this[s_restServerListeningUrl] = value; }
        }

        [ConfigurationProperty(s_usersFileName, IsRequired = false, DefaultValue = "Users\\users.csv")]
        public string usersFileName
        {
            get { return (string)this[s_usersFileName]; }
            set { this[s_usersFileName] = value; }
        }

        [ConfigurationProperty(SyslogEnabledName, IsRequired = false, DefaultValue = false)]
        public bool syslogEnabled
        {
            get { return (bool)this[SyslogEnabledName]; }
            set { this[SyslogEnabledName] = value; }
        }

        /// <summary>
        /// The callback validator names the public static ValidIp4Address method below by string,
        /// so renaming that method breaks this setting.
        /// </summary>
        [ConfigurationProperty(SyslogServerName, IsRequired = false, DefaultValue = "127.0.0.1")]
        [CallbackValidator(CallbackMethodName = "ValidIp4Address", Type = typeof(SystemConfig))]
        public string syslogServer
        {
            get { return (string)this[SyslogServerName]; }
            set { this[SyslogServerName] = value; }
        }

        /// <summary>
        /// ExcludeRange=false makes 1 through IPEndPoint.MaxPort (65535) the allowed range: 0 is
        /// rejected and 65535 is accepted.
        /// </summary>
        [ConfigurationProperty(SyslogPortName, IsRequired = false, DefaultValue = 514)]
        [IntegerValidator(MinValue = 1, MaxValue = IPEndPoint.MaxPort, ExcludeRange = false)]
        public int syslogPort
        {
            get { return (int)this[SyslogPortName]; }
            set { this[SyslogPortName] = value; }
        }

        [ConfigurationProperty(s_ignoreRedundantExchMwi, IsRequired = false, DefaultValue = false)]
        public bool ignoreRedundantExchMwi
        {
            get { return (bool)this[s_ignoreRedundantExchMwi]; }
            set { this[s_ignoreRedundantExchMwi] = value; }
        }

        [ConfigurationProperty(s_notificationInSubscribeResponseSupported, IsRequired = false, DefaultValue = false)]
        public bool notificationInSubscribeResponseSupported
        {
            get { return (bool)this[s_notificationInSubscribeResponseSupported]; }
            set { this[s_notificationInSubscribeResponseSupported] = value; }
        }

        /// <summary>
        /// A regular-expression alternation: the | lets either of the two names match.
        /// </summary>
        [ConfigurationProperty(s_uaRegexAcceptFrom, IsRequired = false, DefaultValue = "MSExchangeUM|Dorbevio TorroVo")]
        public string uaRegexAcceptFrom
        {
            get { return (string)this[s_uaRegexAcceptFrom]; }
            set { this[s_uaRegexAcceptFrom] = value; }
        }

        /// <summary>
        /// Plain int with no range check.
        /// </summary>
        [ConfigurationProperty(s_uaDeclineCode, IsRequired = false, DefaultValue = 486)]
        public int uaDeclineCode
        {
            get { return (int)this[s_uaDeclineCode]; }
            set { this[s_uaDeclineCode] = value; }
        }

        /// <summary>
        /// Dial strings are kept as text so the leading * is preserved, which an int could not
        /// hold.
        /// </summary>
        [ConfigurationProperty(s_exchUmNumber, IsRequired = false, DefaultValue = "*151")]
        public string exchUmNumber
        {
            get { return (string)this[s_exchUmNumber]; }
            set { this[s_exchUmNumber] = value; }
        }

        /// <summary>
        /// Unlike the other flags in this section, this one defaults to true.
        /// </summary>
        [ConfigurationProperty(s_exchUmNoPin, IsRequired = false, DefaultValue = true)]
        public bool exchUmNoPin
        {
            get { return (bool)this[s_exchUmNoPin]; }
            set { this[s_exchUmNoPin] = value; }
        }

        [ConfigurationProperty(s_exchUmDepositPrefix, IsRequired = false, DefaultValue = "*55")]
        public string exchUmDepositPrefix
        {
            get { return (string)this[s_exchUmDepositPrefix]; }
            set { this[s_exchUmDepositPrefix] = value; }
        }

        [ConfigurationProperty(s_testCallNumber, IsRequired = false, DefaultValue = "*789")]
        public string testCallNumber
        {
            get { return (string)this[s_testCallNumber]; }
            set { this[s_testCallNumber] = value; }
        }

        [ConfigurationProperty(s_allowUserDial, IsRequired = false, DefaultValue = false)]
        public bool allowUserDial
        {
            get { return (bool)this[s_allowUserDial]; }
            set { this[s_allowUserDial] = value; }
        }

        [ConfigurationProperty(s_useOutcallUserEndpoint, IsRequired = false, DefaultValue = false)]
        public bool useOutcallUserEndpoint
        {
            get { return (bool)this[s_useOutcallUserEndpoint]; }
            set { this[s_useOutcallUserEndpoint] = value; }
        }

        /// <summary>
        /// Empty by default; the section does not require a value.
        /// </summary>
        [ConfigurationProperty(s_sipDefaultDomain, IsRequired = false, DefaultValue = "")]
        public string sipDefaultDomain
        {
            get { return (string)this[s_sipDefaultDomain]; }
            set { this[s_sipDefaultDomain] = value; }
        }


        [ConfigurationProperty(s_disableExchMissedCalls, IsRequired = false, DefaultValue = false)]
        public bool disableExchMissedCalls
        {
            get { return (bool)this[s_disableExchMissedCalls]; }
            set { this[s_disableExchMissedCalls] = value; }
        }

        /// <summary>
        /// Kept as a string with no IPv4 check, unlike syslogServer, so a malformed address is not
        /// caught by this class.
        /// </summary>
        [ConfigurationProperty(s_haMulticastIpAddress, IsRequired = false, DefaultValue = "239.0.0.7")]
        public string haMulticastIpAddress
        {
            get { return (string)this[s_haMulticastIpAddress]; }
            set { this[s_haMulticastIpAddress] = value; }
        }

        [ConfigurationProperty(s_haMulticastPort, IsRequired = false, DefaultValue = 7071)]
        public int haMulticastPort
        {
            get { return (int)this[s_haMulticastPort]; }
            set { this[s_haMulticastPort] = value; }
        }

        /// <summary>
        /// No validator, so the section accepts a period of 0 or a negative value.
        /// </summary>
        [ConfigurationProperty(s_haAliveSendPeriodSeconds, IsRequired = false, DefaultValue = 60)]
        public int haAliveSendPeriodSeconds
        {
            get { return (int)this[s_haAliveSendPeriodSeconds]; }
            set { this[s_haAliveSendPeriodSeconds] = value; }
        }

        /// <summary>
        /// Inclusive range of 0 to 21600 seconds, i.e. up to six hours; the default of 60 lies
        /// inside it.
        /// </summary>
        [ConfigurationProperty(s_proxyCheckSeconds, IsRequired = false, DefaultValue = 60)]
        [IntegerValidator(MinValue = 0, MaxValue = 21600)]
        public int proxyCheckSeconds
        {
            get { return (int)this[s_proxyCheckSeconds]; }
            set { this[s_proxyCheckSeconds] = value; }
        }

        /// <summary>
        /// The host defaults to empty while forceRegisterPort keeps its nonzero default of 5061
        /// even when no host is set.
        /// </summary>
        [ConfigurationProperty(s_forceRegisterHost, IsRequired = false, DefaultValue = "")]
        public string forceRegisterHost
        {
            get { return (string)this[s_forceRegisterHost]; }
            set { this[s_forceRegisterHost] = value; }
        }

        [ConfigurationProperty(s_forceRegisterPort, IsRequired = false, DefaultValue = 5061)]
        public int forceRegisterPort
        {
            get { return (int)this[s_forceRegisterPort]; }
            set { this[s_forceRegisterPort] = value; }
        }

        /// <summary>
        /// Read by LicenseHelper.GetMachineId: empty keeps the default domain context, otherwise it
        /// selects the container in which the computer is looked up.
        /// </summary>
        [ConfigurationProperty(s_adComputersContainerName, IsRequired = false, DefaultValue = "")]
        public string adComputersContainerName
        {
            get { return (string)this[s_adComputersContainerName]; }
            set { this[s_adComputersContainerName] = value; }
        }

        /// <summary>
        /// GetMachineId uses this only when adComputersContainerName is also set; on its own it has
        /// no effect there.
        /// </summary>
        [ConfigurationProperty(s_adDomainName, IsRequired = false, DefaultValue = "")]
        public string adDomainName
        {
            get { return (string)this[s_adDomainName]; }
            set { this[s_adDomainName] = value; }
        }

        /// <summary>
        /// Callback for syslogServer's validator: IPAddress.Parse throws FormatException for text
        /// that is not an address, and a parsed IPv6 address such as ::1 is rejected with
        /// ArgumentException.
        /// </summary>
        public static void ValidIp4Address(object arg)
        {
            if (IPAddress.Parse(arg.ToString()).AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("value is not an IP4 address");
            }
        }
    }
}
