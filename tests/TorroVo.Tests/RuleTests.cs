using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HA;
using TorroVo.License;
using TorroVo.LyncPlatform;
using TorroVo.Mwi;
using TorroVo.RestServer.Model.Requests;
using TorroVo.RestServer.Model.Requests.Validators;
using TorroVo.Users;
using Xunit;

namespace TorroVo.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, each part on its own.
    /// </summary>
    public class RuleTests
    {
        private static RemoteHaLyncUser User(string sipUri, string extensions)
        {
            return new RemoteHaLyncUser(new LyncUserFileEntry(sipUri, extensions), new HaEntry("partner", false, null));
        }

        [Fact]
        public void UsersFileMonitorSkipsInvalidAndDuplicateEntries()
        {
            var path = Path.Combine(Path.GetTempPath(), "users-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(path, "# comment\nSipUri,Extension\nsip:a@example.com,101\nnot a uri,102\nSIP:A@example.com,103\n" +
                                    "sip:b@example.com,101|104\nsip:c@example.com,\nsip:d@example.com,105\n");
            var monitor = new LyncUsersFileMonitor(path);
            var added = new List<LyncUserFileEntry>();
            monitor.UserAdded += (sender, e) => added.Add(e.FileEntry);
            try
            {
                monitor.Start();
                Assert.Equal(new[] { "sip:a@example.com", "sip:c@example.com", "sip:d@example.com" }, added.Select(u => u.SipUri).OrderBy(u => u));

                // edits one after another, with no parse of the watcher in between
                monitor.Stop();
                monitor.AddUsers(new[] { new LyncUserFileEntry("sip:e@example.com", "106") });
                Assert.Throws<ArgumentException>(() => monitor.AddUsers(new[] { new LyncUserFileEntry("not a uri", "107") }));
                Assert.Throws<ArgumentException>(() => monitor.ModifyUsers(new[] { new LyncUserFileEntry("sip:x@example.com", "107") }));
                monitor.DeleteUsers(new[] { "SIP:D@EXAMPLE.COM" });
                var left = LyncUsersCsvHelper.ParseFile(path).Select(u => u.SipUri).ToArray();
                Assert.Contains("sip:e@example.com", left);
                Assert.DoesNotContain("sip:d@example.com", left);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UsersAreFoundByAnyKeyAndNoKeyIsShared()
        {
            var dict = new LyncUsersDict();
            var a = User("sip:a@example.com", "101|102");
            Assert.True(dict.TryAddUser(a));
            Assert.True(dict.TryGetUser("102", out var found) && found == a);
            Assert.True(dict.TryGetUser("SIP:A@EXAMPLE.COM", out found) && found == a);

            Assert.False(dict.TryAddUser(User("sip:a@example.com", null)));
            Assert.False(dict.TryAddUser(User("sip:b@example.com", "102")));
            Assert.False(dict.TryGetUser("sip:b@example.com", out _));
            Assert.True(dict.TryAddUser(User("sip:b@example.com", "103")));

            Assert.True(dict.TryRemoveUser("101", out found) && found == a);
            Assert.False(dict.TryGetUser("sip:a@example.com", out _));
            Assert.Single(dict.GetAllUsers());
        }

        [Fact]
        public void ExchangeMwiIsParsedAndRenderedAsMessageSummary()
        {
            Assert.True(ExchMwi.TryParse("<mwi messageWaiting=\"True\" unreadVoiceMailCount=\"2\" readVoiceMailCount=\"5\" />", "sip:a@example.com", out var mwi));

            ExchMwi.TryParse("<mwi messageWaiting=\"true\" unreadVoiceMailCount=\"2\" readVoiceMailCount=\"5\" />", "sip:a@example.com", out var same);
            ExchMwi.TryParse("<mwi messageWaiting=\"false\" unreadVoiceMailCount=\"0\" readVoiceMailCount=\"5\" />", "sip:a@example.com", out var read);
            Assert.True(mwi == same);
            Assert.False(mwi == read);
            Assert.Contains("Messages-Waiting: no", read.GetRfc3842MwiNotificationBody("sip:101@proxy"));

            Assert.False(ExchMwi.TryParse("<mwi messageWaiting=\"yes\" unreadVoiceMailCount=\"2\" readVoiceMailCount=\"5\" />", "sip:a@example.com", out var invalid));
            Assert.Null(invalid);
            Assert.False(ExchMwi.TryParse("<mwi messageWaiting=\"true\" unreadVoiceMailCount=\"2\" />", "sip:a@example.com", out _));
        }

        [Fact]
        public void LicenseSeatsAreNeverReleasedBelowZero()
        {
            var license = new LicenseManager();
            license.Start();
            Assert.True(license.TakeUserLicense());
            for (int i = 0; i < 3; i++)
                license.ReleaseUserLicense();
            Assert.Equal(0, license.CurrentLicensedUsers);
        }

        [Fact]
        public void OutboundProxySettingsAreValidated()
        {
            Func<Action<OutboundProxiesDto>, bool> valid = change =>
            {
                var dto = new OutboundProxiesDto { PrimaryProxyHost = "proxy", PrimaryProxyPort = 5060, CheckPeriodSeconds = 60 };
                change(dto);
                return new OutboundProxiesDtoValidator().Validate(dto).IsValid;
            };

            Assert.True(valid(x => { }));
            Assert.True(valid(x => x.CheckPeriodSeconds = 0));
            Assert.True(valid(x => x.BackupOutboundHostsList = "b1:5060, b2:5061"));
            Assert.False(valid(x => x.BackupOutboundHostsList = "b1:5060,B1:5060"));
            Assert.False(valid(x => x.BackupOutboundHostsList = "b1"));
            Assert.False(valid(x => x.BackupOutboundHostsList = "b1:port"));
            Assert.True(valid(x => { x.BackupProxyHost = "b1"; x.BackupProxyPort = 5060; }));
            Assert.False(valid(x => x.BackupProxyHost = "b1"));
            Assert.False(valid(x => x.BackupProxyPort = 5060));
        }
    }
}
