/*
 * Drives the app's telephony through ServerPart, which delivers calls, SUBSCRIBEs, presence and
 * messages to the app and records the calls and messages the app sends. Each test triggers the app
 * through ServerPart or the AppFixture HTTP and config helpers, then polls with Eventually for the
 * result. Outbound calls are found with PlacedCall, searching from _since so that calls from
 * earlier tests are passed over. Alice and Bob have extensions 4001 and 4002. Tests that change
 * config, users, HA owners or outbound proxies restore them in finally blocks, because the app is
 * shared by the whole "App" collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Signaling;
using Newtonsoft.Json.Linq;
using UcmaStandIn;
using Xunit;
using static TorroVo.Tests.AppFixture;

namespace TorroVo.Tests
{
    /// <summary>
    /// The calls, MWI and proxy checks of the program, driven through the stand-in's server part.
    /// </summary>
    [Collection("App")]
    public class TelephonyTests
    {
        /// <summary>
        /// Host part of every URI the proxy presents, both in caller and dialled addresses.
        /// </summary>
        private const string ProxyHost = "10.0.0.1";
        /// <summary>
        /// Presence body with 2 unread and 5 read voicemails, which the NOTIFY bodies below show as
        /// "Voice-Message: 2/5 (0/0)".
        /// </summary>
        private const string Mwi = "<mwidata messageWaiting=\"true\" unreadVoiceMailCount=\"2\" readVoiceMailCount=\"5\" />";

        private readonly AppFixture _app;
        /// <summary>
        /// xUnit creates a new instance for each test, so this holds the count of placed calls when
        /// the current test starts.
        /// </summary>
        private readonly int _since = ServerPart.PlacedCalls.Length;

        public TelephonyTests(AppFixture app)
        {
            _app = app;
        }

        private static ServerCall CallFromProxy(string fromExtension, string dialled)
        {
            return ServerPart.DeliverCall($"sip:{fromExtension}@{ProxyHost}", $"sip:{dialled}@{ProxyHost};user=phone", "Proxy", "Caller " + fromExtension);
        }

        [Fact]
        public void LyncCallToUserIsRelayedToItsProxyDestination()
        {
            // A Lync call to Alice with user agent MSExchangeUM is placed on to her proxy
            // destination, extension 4001 at example.com, and keeps carol as From.
            var caller = ServerPart.DeliverCall("sip:carol@example.com", Alice, "MSExchangeUM", "Carol");
            var placed = PlacedCall(_since, c => c.From == "sip:carol@example.com" && c.To == "sip:4001@example.com;user=phone");
            // The inbound leg is not accepted until the relayed call is answered.
            Assert.Equal(CallState.Establishing, caller.Call.State);

            placed.Answer();
            Eventually(() => caller.Call.State == CallState.Established, "the Lync call accepted");

            // SequenceEqual on the received tones means any dropped or reordered tone fails the
            // test.
            var tones = new[] { 3, 11, 5, 0, 9, 1 };
            foreach (var tone in tones)
                caller.SendTone(tone);
            Eventually(() => placed.TonesReceived.SequenceEqual(tones), "the tones relayed in the order sent");
            caller.SendAudio(new byte[] { 1, 2, 3, 4 });
            Eventually(() => placed.AudioReceived.SequenceEqual(new byte[] { 1, 2, 3, 4 }), "the audio relayed");

            caller.HangUp();
            Eventually(() => placed.Call.State == CallState.Terminated, "the proxy call ended");
        }

        [Fact]
        public void LyncCallFromUnacceptedUserAgentIsDeclined()
        {
            // Unlike MSExchangeUM above, this user agent gets a 486 final response.
            var caller = ServerPart.DeliverCall("sip:mallory@example.com", Alice, "Some Softphone 1.0", "Mallory");
            Eventually(() => caller.Rejection != null, "a final answer");
            Assert.Equal(486, caller.Rejection.ResponseCode);
            // Searches all placed calls, not just those since _since, so no call from mallory may
            // exist at all.
            Assert.DoesNotContain(ServerPart.PlacedCalls, c => c.From == "sip:mallory@example.com");
        }

        [Fact]
        public void ProxyCallsToVoicemailNumbersReachTheVoicemailOfTheRightUser()
        {
            // deposit prefix + Alice's extension, dialled by Bob
            var deposit = CallFromProxy("4002", "*554001");
            // *55 followed by 4001, dialled from 4002, gives From Bob and To Alice's URI with
            // ";opaque=app:voicemail".
            var placed = PlacedCall(_since, c => c.From == Bob && c.To == Alice + ";opaque=app:voicemail");
            placed.Answer();
            Eventually(() => deposit.Call.State == CallState.Established, "the deposit call accepted");

            // a caller who is no user shows with the Lync domain
            CallFromProxy("5551234", "*554002");
            // Because 5551234 matches no user, From is built from the number and the endpoint's
            // default domain.
            var domain = _app.App.LyncPlatform.TrustedApplicationEndpoint.DefaultDomain;
            PlacedCall(_since, c => c.From == $"sip:5551234@{domain};user=phone" && c.To == Bob + ";opaque=app:voicemail");

            // the access number, dialled by Alice from her phone number, skips the PIN prompt
            ServerPart.DeliverCall("tel:4001", $"sip:*151@{ProxyHost};user=phone", "Proxy", "Alice");
            var access = PlacedCall(_since, c => c.From == Alice && c.To == Alice + ";opaque=app:voicemail");
            Assert.Contains(access.Headers, h => h.Name == "Ms-Exchange-Command" && h.GetValue() == "skip-pin");
        }

        [Fact]
        public void CallsAndSubscribesOfUsersOwnedByAnHaPartnerAreRedirectedToIt()
        {
            // Erin, extension 4005, belongs to an HA partner whose proxy address is the target of
            // the redirects.
            const string erin = "sip:erin@example.com", partner = "sip:partner.example.com:5070;transport=tcp";
            var dict = _app.App.LyncPlatform.LyncUsersDict;
            var owner = new HA.HaEntry("partner", false, new Dictionary<string, object> { { "ProxyAddress", partner } });
            // Erin is added straight to the users dictionary as a remote HA user. TryAddUser must
            // return true, so she must not already be present.
            Assert.True(dict.TryAddUser(new TorroVo.LyncPlatform.RemoteHaLyncUser(new TorroVo.Users.LyncUserFileEntry(erin, "4005"), owner)));
            try
            {
                var call = CallFromProxy("4005", "*789");
                Eventually(() => call.Rejection != null, "a final answer");
                // A call is redirected with 302, while the SUBSCRIBE below gets 303. Both carry
                // the partner address in angle brackets as Contact.
                Assert.Equal(302, call.Rejection.ResponseCode);
                Assert.Contains(call.Rejection.SignalingHeaders, h => h.Name == "Contact" && h.GetValue() == "<" + partner + ">");

                var subscription = ServerPart.DeliverSubscribe($"sip:4005@{ProxyHost}", "sip:proxy@proxy.local", false);
                Eventually(() => subscription.Responses.Length == 1, "the SUBSCRIBE answered");
                Assert.Equal(303, subscription.Responses[0].ResponseCode);
                Assert.Contains(subscription.Responses[0].Headers, h => h.Name == "Contact" && h.GetValue() == "<" + partner + ">");

                // the users file listing her too leaves her with her owner; carol, added after her, marks the pass done
                WriteUsers(Alice + ",4001", Bob + ",4002", erin + ",4005", "sip:carol@example.com,4003");
                // Three established users means Alice, Bob and carol, so erin is not established
                // locally.
                Eventually(() => _app.EstablishedUsers().Length == 3, "carol established");
                Assert.True(dict.TryGetUser(erin, out var held) && held is TorroVo.LyncPlatform.RemoteHaLyncUser);
            }
            finally
            {
                WriteUsers(Alice + ",4001", Bob + ",4002");
                // Waits for both the HTTP count and the established list before removing erin from
                // the dictionary.
                Eventually(() => _app.Get("users/count") == "2" && _app.EstablishedUsers().Length == 2, "the two users back");
                dict.TryRemoveUser(erin, out _);
            }
        }

        [Fact]
        public void ProxyCallsByUsersAreTranslatedOrRefused()
        {
            // Alice's dial rule turns seven digits into +1425 plus those digits, e.g. 5551234
            // becomes +14255551234. The provisioning data also names the bot URI for the test
            // call.
            ServerPart.SetProvisioningData(Alice, new Dictionary<string, string> { { @"^(\d{7})$", "+1425$1" } },
                new Dictionary<string, string> { { "botSipUriForTestCall", "sip:testbot@example.com" } });

            // *789 is placed as a call from Alice to the bot URI given in the provisioning data.
            CallFromProxy("4001", "*789");
            PlacedCall(_since, c => c.From == Alice && c.To == "sip:testbot@example.com");

            // With allowUserDial off, an ordinary number from a user gets 404.
            var refused = CallFromProxy("4001", "5551234");
            Eventually(() => refused.Rejection != null, "a final answer");
            Assert.Equal(404, refused.Rejection.ResponseCode);

            _app.SetConfig("allowUserDial", "true");
            try
            {
                // With allowUserDial on, the same number passes the rule and is placed as
                // tel:+14255551234.
                CallFromProxy("4001", "5551234");
                PlacedCall(_since, c => c.From == Alice && c.To == "tel:+14255551234");

                // Bob's extension reaches Bob's own endpoint, which relays to his proxy destination
                CallFromProxy("4001", "4002");
                PlacedCall(_since, c => c.From == Alice && c.To == "sip:4002@example.com;user=phone");
            }
            finally
            {
                _app.SetConfig("allowUserDial", "false");
            }
        }

        [Fact]
        public void ProxyCallHearsLyncRingingAndEarlyMedia()
        {
            // *151 from Bob's extension is placed to Bob's own voicemail URI.
            var caller = CallFromProxy("4002", "*151");
            var placed = PlacedCall(_since, c => c.From == Bob && c.To == Bob + ";opaque=app:voicemail");

            // The 180 carries a P-Asserted-Identity header. The test checks only that a 180
            // reaches the proxy caller.
            placed.SendProvisionalResponse(180, new SignalingHeader("P-Asserted-Identity", "\"Voicemail\" <sip:vm@example.com>"));
            Eventually(() => caller.ProvisionalResponses.Any(r => r.ResponseCode == 180), "ringing relayed");

            // the first audio starts early media towards the proxy; what comes with it is lost
            placed.StartEarlyMedia();
            // Audio is sent again on each poll, because bytes sent before early media is set up
            // are lost. Only the first three bytes received are compared.
            Eventually(() =>
            {
                placed.SendAudio(new byte[] { 9, 8, 7 });
                return caller.AudioReceived.Take(3).SequenceEqual(new byte[] { 9, 8, 7 });
            }, "early media relayed");
            // Early media brings a 183 but does not answer the call, so the proxy leg stays
            // Establishing.
            Assert.Contains(caller.ProvisionalResponses, r => r.ResponseCode == 183);
            Assert.Equal(CallState.Establishing, caller.Call.State);
            placed.HangUp();
            Eventually(() => caller.Call.State == CallState.Terminated, "the proxy call ended");
        }

        [Fact]
        public void TransferFromLyncReplacesTheProxyCall()
        {
            var caller = CallFromProxy("4001", "*151");
            var placed = PlacedCall(_since, c => c.From == Alice && c.To == Alice + ";opaque=app:voicemail");
            placed.Answer();
            Eventually(() => caller.Call.State == CallState.Established, "the proxy call accepted");

            // Transferring the Lync leg makes the app send the proxy a REFER with Replaces.
            // ServerPart exposes that as CallToReplace.
            placed.Transfer("sip:dave@example.com");
            Eventually(() => caller.CallToReplace != null, "a REFER with Replaces to the proxy");

            // The proxy answers the REFER with a new call that has the same From and To and names
            // the call to replace.
            var replacing = ServerPart.DeliverCall(caller.From, caller.To, "Proxy", "Caller 4001", caller.CallToReplace);
            var transferred = PlacedCall(_since, c => c.To == "sip:dave@example.com");
            // The transferred call keeps Alice, the original caller, as From.
            Assert.Equal(Alice, transferred.From);
            transferred.Answer();
            Eventually(() => replacing.Call.State == CallState.Established, "the replacing call accepted");
            // Once the replacing call is accepted, both original legs are ended.
            Eventually(() => caller.Call.State == CallState.Terminated && placed.Call.State == CallState.Terminated, "the replaced calls ended");
        }

        [Fact]
        public void MwiReachesSubscribedProxyInDialog()
        {
            // The counter is read before the SUBSCRIBE, so the check below is relative and does
            // not depend on earlier tests.
            int subscribes = (int)JObject.Parse(_app.Get("mwi/counters"))["ProxySubscribeReceived"];
            var subscription = ServerPart.DeliverSubscribe($"sip:4001@{ProxyHost}", "sip:proxy@proxy.local", false);
            Eventually(() => subscription.Responses.Length == 1, "the SUBSCRIBE answered");
            Assert.Equal(200, subscription.Responses[0].ResponseCode);
            Assert.Equal(subscribes + 1, (int)JObject.Parse(_app.Get("mwi/counters"))["ProxySubscribeReceived"]);

            Assert.True(ServerPart.DeliverPresence(Alice, "mwi", Mwi));
            // Message-Account is the subscriber's extension at ProxyHost, and the counts 2/5 come
            // from Mwi.
            var body = $"Messages-Waiting: yes\r\nMessage-Account: sip:4001@{ProxyHost}\r\nVoice-Message: 2/5 (0/0)\r\n\r\n";
            Eventually(() => subscription.Notifications.Contains(body), "the in-dialog NOTIFY");
            var state = JObject.Parse(_app.Get("mwi/" + Alice));
            Assert.Equal(2, (int)state["LastMwi"]["UnreadVoiceMailCount"]);
            Assert.True((int)state["UserMwiCounters"]["ProxyNotifySendOk"] > 0);
            // An unknown user has no MWI state, so the endpoint returns 404.
            Assert.Equal(HttpStatusCode.NotFound, _app.Send(HttpMethod.Get, "mwi/sip:nobody@example.com").Status);

            // A refresh must get a second response and at least one new NOTIFY.
            int notified = subscription.Notifications.Length;
            subscription.Refresh();
            Eventually(() => subscription.Responses.Length == 2 && subscription.Notifications.Length > notified, "the refresh answered and notified");

            // In a polling SUBSCRIBE (true), the response carries the same MWI body together with
            // an ms-piggyback-cseq header.
            var polling = ServerPart.DeliverSubscribe($"sip:4001@{ProxyHost}", "sip:proxy@proxy.local", true);
            Eventually(() => polling.Responses.Length == 1, "the polling SUBSCRIBE answered");
            Assert.Equal(body, polling.Responses[0].Body);
            Assert.Contains(polling.Responses[0].Headers, h => h.Name == "ms-piggyback-cseq");
            subscription.Terminate();
        }

        [Fact]
        public void UnexpectedRequestsToTheProxyEndpointAreDeclined()
        {
            // On the proxy endpoint, MESSAGE gets 503 and NOTIFY gets 200.
            Assert.Equal(503, ServerPart.DeliverMessage(MessageType.Message, $"sip:4001@{ProxyHost}", "sip:proxy@proxy.local"));
            Assert.Equal(200, ServerPart.DeliverMessage(MessageType.Notify, $"sip:4001@{ProxyHost}", "sip:proxy@proxy.local"));
        }

        [Fact]
        public void MwiSubscribeFromUnknownUserIsDeclined()
        {
            // Extension 4999 belongs to no user, so the SUBSCRIBE gets 404.
            var subscription = ServerPart.DeliverSubscribe($"sip:4999@{ProxyHost}", "sip:proxy@proxy.local", false);
            Eventually(() => subscription.Responses.Length == 1, "the SUBSCRIBE answered");
            Assert.Equal(404, subscription.Responses[0].ResponseCode);
        }

        [Fact]
        public void MwiWithoutSubscriberIsSentUnsolicitedOnceOutboundHostIsSet()
        {
            // Bob has no subscriber, and outboundHost has the value this test restores in finally.
            // The 300 ms sleep gives the app time to send a NOTIFY, which must not happen.
            Assert.True(ServerPart.DeliverPresence(Bob, "mwi", Mwi));
            Thread.Sleep(300);
            Assert.DoesNotContain(ServerPart.Messages, m => m.To == "sip:4002@example.com;user=phone");

            _app.SetConfig("outboundHost", "127.0.0.1");
            try
            {
                // After outboundHost is changed, the same presence must produce a NOTIFY addressed
                // to Bob's proxy destination.
                Assert.True(ServerPart.DeliverPresence(Bob, "mwi", Mwi));
                Eventually(() => ServerPart.Messages.Any(m => m.MessageType == MessageType.Notify && m.To == "sip:4002@example.com;user=phone" &&
                    m.Body.StartsWith("Messages-Waiting: yes\r\nMessage-Account: sip:4002@example.com;user=phone")), "the unsolicited NOTIFY");
            }
            finally
            {
                _app.SetConfig("outboundHost", "localhost");
            }
        }

        [Fact]
        public void OutboundProxyFailsOverToTheBackupThatAnswers()
        {
            // Binding to port 0 and stopping at once yields a port with no listener, so the
            // primary refuses connections.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();

            var backup = new TcpListener(IPAddress.Loopback, 0);
            backup.Start();
            int backupPort = ((IPEndPoint)backup.LocalEndpoint).Port;
            // The backup reads once from each connection and replies with a SIP 200 OK. Stopping
            // the listener in finally makes AcceptTcpClient throw SocketException, which ends the
            // loop. IsBackground keeps this thread from holding the process open.
            var answering = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = backup.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            stream.Read(new byte[4096], 0, 4096);
                            var ok = Encoding.ASCII.GetBytes("SIP/2.0 200 OK\r\nContent-Length: 0\r\n\r\n");
                            stream.Write(ok, 0, ok.Length);
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true };
            answering.Start();

            try
            {
                // The primary is the closed port and the backup is the answering listener, both on
                // 127.0.0.1.
                var config = $"{{\"PrimaryProxyHost\":\"127.0.0.1\",\"PrimaryProxyPort\":{closedPort},\"BackupProxyHost\":\"127.0.0.1\",\"BackupProxyPort\":{backupPort},\"CheckPeriodSeconds\":30}}";
                Assert.Equal(HttpStatusCode.NoContent, _app.Send(HttpMethod.Post, "outboundProxies/config", config).Status);
                // The backup must become current with IsPrimary false.
                Eventually(() => _app.Get("outboundProxies/current").Contains($"\"ProxyPort\":{backupPort},\"IsPrimary\":false"), "the backup proxy current");
                var details = _app.Get("outboundProxies/details");
                Assert.Contains($"\"Port\":{closedPort},\"State\":2", details);
                Assert.Contains($"\"Port\":{backupPort},\"State\":1", details);
            }
            finally
            {
                backup.Stop();
                // Restores a single primary at localhost:5060 with no backup and a 60 second check
                // period.
                _app.Send(HttpMethod.Post, "outboundProxies/config", "{\"PrimaryProxyHost\":\"localhost\",\"PrimaryProxyPort\":5060,\"CheckPeriodSeconds\":60}");
            }
        }
    }
}
