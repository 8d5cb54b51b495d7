using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using TorroVo.LyncPlatform;
using Xunit;
using static TorroVo.Tests.AppFixture;

namespace TorroVo.Tests
{
    /// <summary>
    /// The admin REST API of the started Application, over HTTP on loopback.
    /// </summary>
    [Collection("App")]
    public class RestApiTests
    {
        private readonly AppFixture _app;

        public RestApiTests(AppFixture app)
        {
            _app = app;
        }

        private JObject GetObject(string path) => JObject.Parse(_app.Get(path));

        [Fact]
        public void AppConfigValueIsSavedReadBackAndRestored()
        {
            Assert.Equal("*789", (string)GetObject("appConfig")["testCallNumber"]);

            _app.SetConfig("testCallNumber", "*790");
            Assert.Equal("*790", (string)GetObject("appConfig")["testCallNumber"]);
            var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            Assert.Contains("testCallNumber=\"*790\"", File.ReadAllText(configFile));

            // a file that can't be written fails the request
            File.Move(configFile, configFile + ".saved");
            Directory.CreateDirectory(configFile);
            try
            {
                Assert.Equal(HttpStatusCode.InternalServerError, _app.Send(HttpMethod.Post, "appConfig/setVal?name=testCallNumber&value=*791").Status);
            }
            finally
            {
                Directory.Delete(configFile);
                File.Move(configFile + ".saved", configFile);
            }

            Assert.Equal(HttpStatusCode.NoContent, _app.Send(HttpMethod.Post, "appConfig/restoreDefaults").Status);
            Assert.Equal("*789", (string)GetObject("appConfig")["testCallNumber"]);
        }

        [Fact]
        public void AppConfigRefusesUnknownAndInvalidValues()
        {
            Assert.Equal(HttpStatusCode.InternalServerError, _app.Send(HttpMethod.Post, "appConfig/setVal?name=noSuchSetting&value=1").Status);
            Assert.Equal(HttpStatusCode.InternalServerError, _app.Send(HttpMethod.Post, "appConfig/setVal?name=proxyCheckSeconds&value=-5").Status);
            Assert.Equal(60, (int)GetObject("appConfig")["proxyCheckSeconds"]);
        }

        [Fact]
        public void MachineIdIsStableAndAKeyNotSignedForItLeavesTheTrial()
        {
            var machineId = (string)JToken.Parse(_app.Get("license/machineId"));
            Assert.Matches("^[0-9a-f]{40}$", machineId);
            Assert.Equal(machineId, (string)JToken.Parse(_app.Get("license/machineId")));

            // a well-formed token whose signature was made up
            var (status, body) = _app.Send(HttpMethod.Post, "license", "\"eyJhbGciOiJIUzI1NiIsInR5cCI6IkpXVCJ9.eyJtYWRlIjoidXAifQ.bWFkZSB1cCBzaWduYXR1cmU\"");
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("Invalid signature", body);
            var usage = GetObject("license/usage");
            Assert.True((bool)usage["IsTrialLicense"]);
            Assert.Equal(3, (int)usage["MaxLicensedUsers"]);
        }

        [Fact]
        public void UsersAreListedAndLookedUp()
        {
            var users = JArray.Parse(_app.Get("users"));
            Assert.Equal(new[] { Alice, Bob }, users.Select(u => (string)u["SipUri"]).OrderBy(u => u));
            Assert.All(users, u => Assert.Equal("Established", (string)u["State"]));
            Assert.Equal("2", _app.Get("users/count"));
            Assert.Equal(Path.GetFullPath(Config.AppConfig.Instance.SystemConfig.usersFileName), (string)JToken.Parse(_app.Get("users/usersFileName")));

            var alice = GetObject("users/" + Alice);
            Assert.Equal("4001", (string)alice["RawExtension"]);
            Assert.Equal(HttpStatusCode.NotFound, _app.Send(HttpMethod.Get, "users/sip:nobody@example.com").Status);
            Assert.Equal(HttpStatusCode.BadRequest, _app.Send(HttpMethod.Get, "users/nobody").Status);
        }

        [Fact]
        public void UsersAddedModifiedAndDeletedChangeTheFileAndTheEndpoints()
        {
            const string carol = "sip:carol@example.com";
            Assert.Equal(HttpStatusCode.NoContent, _app.Send(HttpMethod.Post, "users", $"[{{\"SipUri\":\"{carol}\",\"Extension\":\"4003\"}}]").Status);
            Eventually(() => _app.EstablishedUsers().Contains(carol), "carol established");
            Assert.Contains(carol, File.ReadAllText(UsersFile));
            Assert.Equal(HttpStatusCode.InternalServerError, _app.Send(HttpMethod.Post, "users", $"[{{\"SipUri\":\"{carol}\"}}]").Status);

            Assert.Equal(HttpStatusCode.NoContent, _app.Send(HttpMethod.Put, "users", $"[{{\"SipUri\":\"{carol}\",\"Extension\":\"4013\"}}]").Status);
            Eventually(() => _app.Send(HttpMethod.Get, "users/" + carol).Body.Contains("\"RawExtension\":\"4013\""), "carol's new extension");

            Assert.Equal(HttpStatusCode.NoContent, _app.Send(HttpMethod.Delete, "users", $"[\"{carol}\"]").Status);
            Eventually(() => _app.Get("users/count") == "2", "carol removed");
            Assert.DoesNotContain(carol, File.ReadAllText(UsersFile));
        }

        [Fact]
        public void OutboundProxiesShowTheConfiguredPrimary()
        {
            var config = GetObject("outboundProxies/config");
            Assert.Equal("localhost", (string)config["PrimaryProxyHost"]);
            Assert.Equal(5060, (int)config["PrimaryProxyPort"]);
            var current = GetObject("outboundProxies/current");
            Assert.Equal("localhost", (string)current["ProxyHost"]);
            Assert.True((bool)current["IsPrimary"]);
            Assert.Single(JArray.Parse(_app.Get("outboundProxies/details")));
        }

        [Fact]
        public void InvalidRequestBodiesAreRefusedAndNothingIsSaved()
        {
            var config = _app.Get("outboundProxies/config");
            var proxies = _app.Send(HttpMethod.Post, "outboundProxies/config", "{\"PrimaryProxyHost\":\"\",\"PrimaryProxyPort\":5060,\"CheckPeriodSeconds\":10}");
            Assert.Equal(HttpStatusCode.BadRequest, proxies.Status);
            Assert.Contains("'Primary Proxy Host' must not be empty", proxies.Body);
            Assert.Contains("'Check Period Seconds' must be greater than or equal to '30'", proxies.Body);
            Assert.Equal(config, _app.Get("outboundProxies/config"));

            // one invalid element refuses the whole list
            var users = _app.Send(HttpMethod.Post, "users", "[{\"SipUri\":\"sip:carol@example.com\",\"Extension\":\"4003\"},{\"SipUri\":\"\",\"Extension\":\"2101\"}]");
            Assert.Equal(HttpStatusCode.BadRequest, users.Status);
            Assert.Contains("Invalid SIP URI", users.Body);
            Assert.DoesNotContain("carol", File.ReadAllText(UsersFile));
        }

        [Fact]
        public void VersionNamesTheProgram()
        {
            var version = GetObject("sysInfo/version");
            Assert.Equal(typeof(Application).Assembly.GetName().Version.ToString(), (string)version["ApplicationVersion"]);
        }

        [Fact]
        public void HaIsInactiveWithALocalUsersFile()
        {
            Assert.False((bool)GetObject("ha/status")["IsActive"]);
            Assert.Equal(HttpStatusCode.NotImplemented, _app.Send(HttpMethod.Get, "ha/usersOwner").Status);
        }

        [Fact]
        public void LicenseChangeRestartsEveryUser()
        {
            _app.App.LyncPlatform.LyncUsersDict.TryGetUser(Alice, out LyncUserBase before);
            _app.App.LicenseManager.Update();
            Eventually(() => _app.App.LyncPlatform.LyncUsersDict.TryGetUser(Alice, out LyncUserBase after) && after != before
                && _app.EstablishedUsers().Length == 2, "the users restarted");
            Assert.Equal(2, (int)GetObject("license/usage")["CurrentLicensedUsers"]);
        }

        [Fact]
        public void AFourthUserIsRefusedByTheTrialLicense()
        {
            const string carol = "sip:carol@example.com", dave = "sip:dave@example.com";
            try
            {
                WriteUsers(Alice + ",4001", Bob + ",4002", carol + ",4003", dave + ",4004");
                Eventually(() => _app.EstablishedUsers().Length == 3, "three users established");
                Thread.Sleep(300);
                Assert.Equal(new[] { Alice, Bob, carol }, _app.EstablishedUsers().OrderBy(u => u));
                Assert.False(_app.App.LyncPlatform.LyncUsersDict.TryGetUser(dave, out _));
                Assert.Equal(3, (int)GetObject("license/usage")["CurrentLicensedUsers"]);
            }
            finally
            {
                WriteUsers(Alice + ",4001", Bob + ",4002");
                Eventually(() => _app.Get("users/count") == "2" && _app.EstablishedUsers().Length == 2, "the two users back");
            }
        }
    }
}
