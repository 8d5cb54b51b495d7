/*
 * Returns version strings over REST under sysInfo.
 */
using System;
using System.Reflection;
using System.Web.Http;
using TorroVo.LyncPlatform;
using TorroVo.RestServer.Model.Responses;

namespace TorroVo.RestServer.Controllers
{
    [RoutePrefix("sysInfo")]
    public class SysInfoController : ControllerBase
    {
        public SysInfoController(Application app) : base(app)
        {
        }

        [HttpGet]
        [Route("version")]
        public VersionResponse GetVersion()
        {
            // ApplicationVersion is the version of the executing assembly, which is the one that
            // holds this controller. UcmaVersion is the product version reported by LyncPlatform.
            return new VersionResponse
                   {
                       ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                       UcmaVersion = LyncPlatform.LyncPlatform.GetUcmaVersion().ProductVersion.ToString()
                   };
        }
    }
}
