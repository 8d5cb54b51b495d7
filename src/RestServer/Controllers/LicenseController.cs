/*
 * Reads, writes and reports the license over REST under license. File work goes to LicenseHelper,
 * and usage comes from the application's LicenseManager.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using TorroVo.License;
using AutoMapper;
using TorroVo.RestServer.Model.Responses;

namespace TorroVo.RestServer.Controllers
{
    [RoutePrefix("license")]
    public class LicenseController : ControllerBase
    {
        public LicenseController(Application app) : base(app)
        {
        }

        [HttpGet]
        [Route("machineId")]
        public String GetMachineId()
        {
            return LicenseHelper.GetMachineId();
        }

        /// <summary>
        /// No verb attribute is set here, so Web API's naming convention treats this Get-prefixed
        /// action as GET.
        /// </summary>
        [Route("")]
        public Dictionary<String, Object> GetLicenseInfo()
        {
            try
            {
                return LicenseHelper.ReadLicenseFile();
            }
            catch (Exception ex)
            {
                // Any failure while reading the license becomes a 500 response that carries the
                // exception.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                                                                            "Invalid or not found license",
                                                                            ex));
            }
        }

        [HttpPost]
        [Route("")]
        public void WriteLicenseFile([FromBody] String licenseString)
        {
            // The file is written first, so LicenseManager.Update runs only once the new license
            // is in place.
            LicenseHelper.WriteLicenseFile(licenseString);
            _app.LicenseManager.Update();
        }

        [HttpGet]
        [Route("usage")]
        public LicenseUsageResponse GetLicenseUsage()
        {
            // Usage fields are mapped directly from the live LicenseManager.
            return Mapper.Map<LicenseUsageResponse>(_app.LicenseManager);
        }
    }
}
