/*
 * Lists, reads and changes Lync users over REST under users. Reads use the in-memory LyncUsersDict
 * and show only users managed on this server. Add, delete and modify go through
 * LyncUsersFileMonitor instead of the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using TorroVo.LyncPlatform;
using TorroVo.RestServer.Model.Requests;
using TorroVo.RestServer.Model.Responses;
using TorroVo.Config;

namespace TorroVo.RestServer.Controllers
{
    [RoutePrefix("users")]
    public class UsersController : ControllerBase
    {
        public UsersController(Application app) : base(app)
        {
        }

        [Route("")]
        [HttpGet]
        public IEnumerable<UserResponse> GetAllUsers()
        {
            // Only entries with IslocalUser set are mapped, so users managed elsewhere are left
            // out.
            return Mapper.Map<IEnumerable<UserResponse>>(_app.LyncPlatform.LyncUsersDict.GetAllUsers().Where(x => x.IslocalUser));
        }

        [Route("usersFileName")]
        [HttpGet]
        public String GetUsersFileName()
        {
            // Path.GetFullPath resolves a relative configured name against the process's current
            // directory.
            return System.IO.Path.GetFullPath(AppConfig.Instance.SystemConfig.usersFileName);
        }

        [Route("count")]
        [HttpGet]
        public Int32 GetUsersCount()
        {
            // Uses the same local-only filter as the list, so the count and the list agree.
            return _app.LyncPlatform.LyncUsersDict.GetAllUsers().Count(x => x.IslocalUser);
        }

        [Route("{user}")]
        [HttpGet]
        public UserResponse GetUser(String user)
        {
            ValidateSipUri(user);

            LyncUserBase luser;
            if (_app.LyncPlatform.LyncUsersDict.TryGetUser(user, out luser))
            {
                LyncUser lyncUser = luser as LyncUser;
                // A user that is found but is not a LyncUser is not managed locally, which is also
                // a 404.
                if (lyncUser == null)
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound,
                                                                                "User is not managed locally"));

                return Mapper.Map<UserResponse>(lyncUser);
            }
            throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound,
                                                                        "User not found"));
        }

        [Route("")]
        [HttpPost]
        public void AddUsers(IEnumerable<UserDto> users)
        {
            // DTOs are mapped to LyncUserFileEntry before the monitor receives them. Delete takes
            // SIP URIs as plain strings instead.
            _app.LyncUsersFileMonitor.AddUsers(Mapper.Map<IEnumerable<Users.LyncUserFileEntry>>(users));
        }

        [Route("")]
        [HttpDelete]
        public void DeleteUsers(IEnumerable<String> users)
        {
            _app.LyncUsersFileMonitor.DeleteUsers(users);
        }

        [Route("")]
        [HttpPut]
        public void ModifyUsers(IEnumerable<UserDto> users)
        {
            _app.LyncUsersFileMonitor.ModifyUsers(Mapper.Map<IEnumerable<Users.LyncUserFileEntry>>(users));
        }
    }
}
