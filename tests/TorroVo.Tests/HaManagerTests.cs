using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HA;
using Xunit;
using static TorroVo.Tests.AppFixture;

namespace TorroVo.Tests
{
    /// <summary>
    /// HA partners in one process, on a multicast group of the test network namespace.
    /// </summary>
    public class HaManagerTests
    {
        private static HaManagerSettings Settings(string id, string group)
        {
            return new HaManagerSettings
            {
                MulticastIpAddress = "239.255.71.1",
                MulticastIpPort = 17071,
                AliveSendPeriod = TimeSpan.FromMilliseconds(100),
                Group = group,
                Id = id,
                ImAliveExtraData = new Dictionary<string, object> { { "ProxyAddress", "sip:" + id + ":5070" } }
            };
        }

        [Fact]
        public void PartnersShareTheUsersAndTheSurvivorTakesThemAll()
        {
            const string group = @"\\server\share\users.csv";
            var a = new HaManager(Settings("server-a", group));
            var b = new HaManager(Settings("server-b", group));
            var other = new HaManager(Settings("server-c", @"\\server\other\users.csv"));
            int updates = 0;
            a.HaMembersUpdated += (sender, e) => Interlocked.Increment(ref updates);
            var users = Enumerable.Range(1, 20).Select(i => $"sip:user{i}@example.com").ToArray();
            try
            {
                a.Start();
                b.Start();
                other.Start();
                Eventually(() => a.RemoteHaEntries.Length == 1 && b.RemoteHaEntries.Length == 1, "the partners seeing each other");
                Thread.Sleep(300);
                Assert.Equal("server-b", a.RemoteHaEntries.Single().Id);
                Assert.Equal("sip:server-b:5070", a.RemoteHaEntries.Single().ExtraData["ProxyAddress"]);

                foreach (var user in users)
                {
                    var ownerSeenByA = a.GetHaEntry(user);
                    var ownerSeenByB = b.GetHaEntry(user.ToUpperInvariant());
                    Assert.Equal(ownerSeenByA.Id, ownerSeenByB.Id);
                    Assert.NotEqual(ownerSeenByA.IsLocal, ownerSeenByB.IsLocal);
                }
                Assert.Contains(users, u => a.GetHaEntry(u).IsLocal);
                Assert.Contains(users, u => !a.GetHaEntry(u).IsLocal);

                int updatesBeforeStop = updates;
                b.Stop();
                Eventually(() => a.RemoteHaEntries.Length == 0 && updates > updatesBeforeStop, "the stopped partner dropped");
                Assert.All(users, u => Assert.True(a.GetHaEntry(u).IsLocal));
            }
            finally
            {
                a.Stop();
                b.Stop();
                other.Stop();
            }
        }
    }
}
