using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using TorroVo.LyncPlatform;
using UcmaStandIn;
using Xunit;

namespace TorroVo.Tests
{
    /// <summary>
    /// The program's Application, started once on the UCMA stand-in with two users, for every
    /// test that talks to it.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public const string Alice = "sip:alice@example.com";
        public const string Bob = "sip:bob@example.com";
        public const string UsersFile = "Users/users.csv";

        public Application App { get; }
        public HttpClient Http { get; } = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:9999/") };

        public AppFixture()
        {
            // The relative UsersFile path then resolves under the test binaries' directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory("Users");
            WriteUsers(Alice + ",4001", Bob + ",4002");
            App = new Application();
            App.Start(new string[0]);
            // Fails after Eventually's default 10 seconds if either user never reaches the
            // "Established" state.
            Eventually(() => EstablishedUsers().Length == 2);
        }

        public void Dispose()
        {
            App.Stop();
        }

        internal string[] EstablishedUsers()
        {
            return App.LyncPlatform.LyncUsersDict.GetAllUsers().OfType<LyncUser>().Where(u => u.State == "Established").Select(u => u.SipUri).ToArray();
        }

        /// <summary>
        /// Rewrites the users file in one write, without truncating it first, so that the program's
        /// file monitor never reads it empty; blank lines pad a shorter content.
        /// </summary>
        public static void WriteUsers(params string[] lines)
        {
            using (var file = new FileStream(UsersFile, FileMode.OpenOrCreate))
            {
                // Padding keeps stale bytes from surviving: an old 60-byte file and 40 bytes of
                // new text give 20 trailing newlines. Longer new text is left unpadded and simply
                // extends the file.
                var content = Encoding.ASCII.GetBytes(("SipUri,Extension\n" + string.Join("\n", lines) + "\n").PadRight((int)file.Length, '\n'));
                file.Write(content, 0, content.Length);
            }
        }

        public static void Eventually(Func<bool> condition, string what = "condition", int timeoutMs = 10000)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            // The condition is checked at least once, even when timeoutMs is zero. It is then
            // polled every 50 ms until the deadline, when the assert fails.
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The first call the program placed from the index 'since' on that matches.
        /// </summary>
        public static ServerCall PlacedCall(int since, Func<ServerCall, bool> match)
        {
            ServerCall call = null;
            // Each poll reads a fresh snapshot. Passing the PlacedCalls length taken before acting
            // skips calls from earlier tests.
            Eventually(() => (call = ServerPart.PlacedCalls.Skip(since).FirstOrDefault(match)) != null, "a placed call");
            return call;
        }

        public (HttpStatusCode Status, string Body) Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = Http.SendAsync(request).Result;
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        public void SetConfig(string name, string value)
        {
            // Only the value is URL-encoded, so name must already be URL-safe; the setting must
            // answer 204.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, $"appConfig/setVal?name={name}&value={WebUtility.UrlEncode(value)}").Status);
        }

        public string Get(string path)
        {
            var (status, body) = Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.OK, status);
            return body;
        }
    }

    /// <summary>
    /// Classes marked [Collection("App")] share this one fixture, so the Application starts only
    /// once for all of them.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
