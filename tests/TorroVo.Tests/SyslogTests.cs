/*
 * Checks that the app's syslog target sends log events to a UDP listener and stops once syslog is
 * turned off. The test turns syslog on through the appConfig endpoint and reads datagrams until
 * the line announcing the target arrives. It then turns syslog off and expects receives to time
 * out. The finally block turns syslog off again, so a failed assertion does not leave the shared
 * app logging to a closed port.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace TorroVo.Tests
{
    [Collection("App")]
    public class SyslogTests
    {
        private readonly AppFixture _app;

        public SyslogTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void LogEventsReachTheSyslogServerUntilItIsTurnedOff()
        {
            // Port 0 lets the OS choose a free port, which is read back on the next line.
            using (var syslogServer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)syslogServer.Client.LocalEndPoint).Port;
                // Receive throws SocketException after 5000 ms, so a missing log line fails the
                // test instead of hanging it.
                syslogServer.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                try
                {
                    Assert.Equal(HttpStatusCode.NoContent, _app.Send(HttpMethod.Post, $"appConfig/syslog?enabled=true&server=127.0.0.1&port={port}").Status);
                    string logged = $"Syslog target sends to 127.0.0.1:{port}";
                    // Datagrams without the announcement are skipped, since other log events may
                    // arrive first.
                    while (!Encoding.UTF8.GetString(syslogServer.Receive(ref from)).Contains(logged))
                    {
                    }

                    Assert.Equal(HttpStatusCode.NoContent, _app.Send(HttpMethod.Post, $"appConfig/syslog?enabled=false&server=127.0.0.1&port={port}").Status);
                    // The loop drains anything still queued and passes only once 500 ms go by
                    // without a datagram.
                    syslogServer.Client.ReceiveTimeout = 500;
                    Assert.Throws<SocketException>(new Action(() =>
                    {
                        while (true)
                            syslogServer.Receive(ref from);
                    }));
                    _app.SetConfig("testCallNumber", "*789");
                    // A single receive must time out even after another config change.
                    Assert.Throws<SocketException>(() => { syslogServer.Receive(ref from); });
                }
                finally
                {
                    _app.Send(HttpMethod.Post, "appConfig/syslog?enabled=false");
                }
            }
        }
    }
}
