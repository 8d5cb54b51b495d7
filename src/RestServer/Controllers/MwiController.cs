/*
 * Serves message-waiting indicator data over REST under mwi: the total counters across users, and
 * the state of one user managed on this server.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using TorroVo.Config;
using TorroVo.License;
using TorroVo.LyncPlatform;
using TorroVo.Mwi;
using TorroVo.RestServer.Model.Requests;
using TorroVo.RestServer.Model.Responses;
using TorroVo.Users;

namespace TorroVo.RestServer.Controllers
{
    [RoutePrefix("mwi")]
    public class MwiController : ControllerBase
    {
        public MwiController(Application app):base(app)
        {
            
        }

        [HttpGet]
        [Route("counters")]
        public MwiCountersResponse GetTotalMwiCounters()
        {
            // Totals come from the static UserMwiCounters.Total, not from a sum over users
            // computed here.
            return Mapper.Map<MwiCountersResponse>(UserMwiCounters.Total);
        }

        [HttpGet]
        [Route("{user}")]
        public UserMwiResponse GetUserMwiInfo(String user)
        {
            ValidateSipUri(user);

            LyncUserBase luser;
            // A SIP URI that is in the user dictionary but is not held as a LyncUser gets a 404
            // saying it belongs to another server. An unknown URI gets 404 'User not found'.
            // Malformed URIs have already failed with 400 in ValidateSipUri.
            if (_app.LyncPlatform.LyncUsersDict.TryGetUser(user, out luser))
            {
                LyncUser lyncUser = luser as LyncUser;
                if (lyncUser == null)
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound,
                                                                                "User is manged on another server"));
                return Mapper.Map<UserMwiResponse>(lyncUser);
            }
            throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound,
                                                                        "User not found"));
        }

    }
}
