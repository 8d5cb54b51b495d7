/*
 * Response body for one registered user, mapped from LyncUser: SIP URI, state, parsed and raw
 * extensions, last error, establish time and duration, register server and port, and user services
 * state.
 */
using System;

namespace TorroVo.RestServer.Model.Responses
{
    public class UserResponse
    {
        public string SipUri { get; set; }
        public string State { get; set; }
        public string[] AllExtensions { get; set; }
        public string RawExtension { get; set; }
        public string ErrorMEssage { get; set; }
        public DateTime? EstablishTime { get; set; }
        public TimeSpan EstablishDuration { get; set; }
        public string RegisterServer { get; set; }
        public int RegisterPort { get; set; }
        public string UserServicesState { get; set; }
    }
}
