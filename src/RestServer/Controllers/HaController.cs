/*
 * Reports high-availability state over REST under ha. Both actions read HaManager from the Lync
 * platform. A null manager means HA is off: status reports this as IsActive false, and usersOwner
 * answers with 501 Not Implemented.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using HA;
using TorroVo.Config;
using TorroVo.RestServer.Model.Responses;
using TorroVo.Users;

namespace TorroVo.RestServer.Controllers
{
    [RoutePrefix("ha")]
    public class HaController : ControllerBase
    {
        public HaController(Application app) : base(app)
        {
        }

        [Route("status")]
        [HttpGet]
        public HaStatusResponse GetHaStatusResponse()
        {
            HaStatusResponse rsp = new HaStatusResponse();
            HaManager haManager = _app.LyncPlatform.HaManager;
            if (haManager == null)
            {
                rsp.IsActive = false;
            }
            else
            {
                // With HA on, the local Id, the update period and the sent-update counter are
                // copied, and AutoMapper maps the remote entries into response objects.
                rsp.IsActive = true;
                rsp.Id = haManager.Settings.Id;
                rsp.UpdateSendPeriodSeconds = haManager.UpdateSendPeriodSeconds;
                rsp.UpdatesSent = haManager.UpdatesSent;
                rsp.RemoteHaEntries = Mapper.Map<HaEntryResponse[]>(haManager.RemoteHaEntries);
            }
            return rsp;
        }

        [Route("usersOwner")]
        [HttpGet]
        public IEnumerable<HaUserOwnerResponse> GetUsersOwner()
        {
            HaManager haManager = _app.LyncPlatform.HaManager;
            if (haManager == null)
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotImplemented, "HA is not active"));

            // The user list comes from the configured users CSV file, parsed again on every
            // request, not from the in-memory user dictionary.
            LyncUserFileEntry[] fileEntries = LyncUsersCsvHelper.ParseFile(AppConfig.Instance.SystemConfig.usersFileName);
            List<HaUserOwnerResponse> rspList = new List<HaUserOwnerResponse>(fileEntries.Length);
            foreach (LyncUserFileEntry fileEntry in fileEntries)
            {
                // Each file entry yields one response, in file order, naming the HA node that owns
                // that SIP URI and whether that node is this one.
                HaEntry haEntry = haManager.GetHaEntry(fileEntry.SipUri);
                rspList.Add(new HaUserOwnerResponse { UserSipUri = fileEntry.SipUri, Owner = haEntry.Id, IsLocal = haEntry.IsLocal });
            }
            return rspList;
        }
    }
}
