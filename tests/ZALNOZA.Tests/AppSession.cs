/*
 * Wraps one app run for a test. It starts a local seller server on free ports, with its mail
 * written into a temporary home folder, and lets the test change the server state. It then sets
 * environment variables naming that home, the device id and the server address, and starts the app
 * on a Screen. The helpers find on-screen items by their text and fail with a dump of the screen.
 * Dispose stops the app before shutting down the server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Xamarin.Forms;
using Xunit;
using ZALNOZA.Droid;
using ZALNOZA.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALNOZA.Tests
{
    // The app as the start joins it (MainActivity.LoadApplication on the screen), against its own server replacement,
    // with its own device id and kept files.
    public sealed class AppSession : IDisposable
    {
        public readonly SellerServer Server;
        public readonly Screen Screen = new Screen();
        public readonly string Home = Directory.CreateTempSubdirectory("zalnoza").FullName;
        public readonly string DeviceId;
        readonly int port;

        public AppSession(string deviceId = "demo-device", Action<ServerState> arrange = null, bool start = true)
        {
            // A null id becomes a new random id of 32 hex digits, so the session runs as a
            // different device.
            DeviceId = deviceId ?? Guid.NewGuid().ToString("N");
            port = FreePort();
            // Result blocks until the server is listening, so it is ready before arrange runs and
            // before the app starts.
            Server = SellerServer.StartAsync(new ServerOptions
            {
                HttpPort = port, SmtpPort = FreePort(), MailDir = Path.Combine(Home, "mail"), Log = TextWriter.Null
            }).Result;
            arrange?.Invoke(Server.State);
            // Environment variables and the default proxy are process-wide, which is why test
            // parallelization is turned off for the assembly.
            Environment.SetEnvironmentVariable("ZALNOZA_HOME", Home);
            Environment.SetEnvironmentVariable("ZALNOZA_DEVICE_ID", DeviceId);
            Environment.SetEnvironmentVariable("ZALNOZA_SERVER", "http://127.0.0.1:" + port);
            // With start set to false, a test can place files in Home and then call Screen.Start
            // itself.
            if (start)
                Screen.Start(MainActivity.LoadApplication);
        }

        // The device loses (true) or finds again (false) the server: the proxy every HttpClient goes through points at a closed port.
        public void Offline(bool lost) => ((WebProxy)HttpClient.DefaultProxy).Address = new Uri("http://127.0.0.1:" + (lost ? FreePort() : port));

        public ServerState State => Server.State;
        public Customer Customer => State.FindByDevice(DeviceId);
        public string Text => Screen.Text;

        /// <summary>
        /// Tap and Type look up the text's "[N]" number first, so a missing item fails with the
        /// screen dump.
        /// </summary>
        public void Tap(string text) => Screen.Tap(Number(text));

        public void Type(string text, string value) => Screen.Type(Number(text), value);

        public int Number(string text)
        {
            int n = Screen.Find(text);
            Assert.True(n >= 0, $"'{text}' is not on the screen:\n{Screen.Text}");
            return n;
        }

        public void Shows(params string[] texts)
        {
            // The screen text is read once, so every expected text is checked against the same
            // snapshot.
            string screen = Screen.Text;
            foreach (string text in texts)
                Assert.True(screen.Contains(text), $"'{text}' is not on the screen:\n{screen}");
        }

        /// <summary>
        /// Any report containing the text passes, not only the latest one.
        /// </summary>
        public void Toasted(string text) =>
            Assert.True(Screen.Reports.Any(r => r.Contains(text)), $"no report '{text}' in:\n{string.Join("\n", Screen.Reports)}");

        /// <summary>
        /// Binding port 0 lets the OS pick an unused loopback port, which is released again.
        /// Nothing listens there afterwards, which is how Offline and the mail-failure test get a
        /// closed port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // The app is stopped before the server, so no calls are still running when the server
            // goes away.
            Screen.Stop();
            Server.DisposeAsync().AsTask().Wait();
        }
    }
}
