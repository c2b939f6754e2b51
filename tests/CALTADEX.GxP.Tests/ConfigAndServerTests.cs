using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using CALTADEX.f;
using CALTADEX.GxP.Comms;
using CALTADEX.GxP.Lib;
using CALTADEX.GxP.SQL;
using CALTADEX.IO;
using Xunit;

namespace CALTADEX.GxP.Tests
{
    public sealed class ConfigAndServerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty folder, and
        /// Dispose deletes it with its contents.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("gxp-").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ServerConfigIsReadChangedAndSavedAsAdminToolDoes()
        {
            var path = Path.Combine(folder, "server.config");
            // The file does not exist yet, so this checks that reading falls back to the defaults
            // instead of throwing.
            var missing = Config.read(path);
            Assert.Equal((17080, false, false, false), (missing.port, missing.https, missing.local, missing.launchOnStartup));
            Assert.Empty(missing.archiveVolumes);

            // The list holds a duplicate and both path styles, and the array comparison below
            // checks that all three come back in order.
            var changed = missing with { port = 18080, https = true, local = true, launchOnStartup = true, archiveVolumes = new[] { @"D:\a", "/b", @"D:\a" } };
            Config.xml(changed).Save(path);
            var read = Config.read(path);
            Assert.Equal((18080, true, true, true), (read.port, read.https, read.local, read.launchOnStartup));
            Assert.Equal(changed.archiveVolumes, read.archiveVolumes);
        }

        /// <summary>
        /// Each value falls back on its own. An unreadable port still lets https be read, and "yes"
        /// is not a boolean, so https stays false while port 443 is kept.
        /// </summary>
        [Theory]
        [InlineData("<config><port>x</port><https>True</https></config>", 17080, true)]
        [InlineData("<config><local>True</local></config>", 17080, false)]
        [InlineData("<config><port>443</port><https>yes</https></config>", 443, false)]
        public void ConfigFallsBackForMissingOrUnreadableValues(string xml, int port, bool https)
        {
            var path = Path.Combine(folder, "server.config");
            File.WriteAllText(path, xml);
            var c = Config.read(path);
            Assert.Equal((port, https), (c.port, c.https));
        }

        /// <summary>
        /// "80a" falls back to the default as a whole rather than giving 80.
        /// </summary>
        [Theory]
        [InlineData("18081", 18081)]
        [InlineData("80a", 17080)]
        [InlineData(null, 17080)]
        public void ParseInt32FallsBackOnText(string text, int expected)
        {
            Assert.Equal(expected, Parse.int_32(text, 17080));
        }

        [Fact]
        public void DefKeepsValuesInItsFile()
        {
            var path = Path.Combine(folder, "server-win.cfg");
            // The values hold '=' and a backslash, so the file must give them back whole.
            File.WriteAllText(path, "");
            var def = new Def(path);
            Assert.Null(def.get("secureFolder"));
            def.set("secureFolder", @"\\srv\secure=1");
            def.set("admin-warning-dismissed", "1");
            var again = new Def(path);
            Assert.Equal(@"\\srv\secure=1", again.get("secureFolder"));
            Assert.Equal("1", again.get("admin-warning-dismissed"));
            again.set("secureFolder", null);
            // def was made before again removed the key, so a value cached when def was built
            // would fail here.
            Assert.Null(def.get("secureFolder"));
            Assert.Equal("1", def.get("admin-warning-dismissed"));
        }

        [Fact]
        public void WriteExceptionsLogsAndRethrows()
        {
            // The message must reach the log file, and the same exception type must come back out.
            var e = Assert.Throws<InvalidOperationException>(() => Log.writeExceptions(() => throw new InvalidOperationException("port refused 1234")));
            Assert.Contains("port refused 1234", File.ReadAllText(Log.path));
        }

        /// <summary>
        /// Port 0 asks the system for any free port. It is released again so the server can bind
        /// it.
        /// </summary>
        static int freePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public async System.Threading.Tasks.Task ServerAnswersOnItsPortUntilStopped()
        {
            var port = freePort();
            var server = new GxPHTTPServer(new DBAPI(folder));
            server.start(false, port, true);
            server.listen();
            using var http = new HttpClient();
            var page = await http.GetStringAsync($"http://localhost:{port}/");
            Assert.Contains(CALTADEX.OEM.SuiteName, page);
            Assert.Contains("running", page);
            // Any path gets the same status page.
            Assert.Contains("running", await http.GetStringAsync($"http://localhost:{port}/any/path"));

            server.stop();
            // Once stopped, nothing listens on the port, so the request fails.
            await Assert.ThrowsAsync<HttpRequestException>(() => http.GetStringAsync($"http://localhost:{port}/"));
        }

        [Fact]
        public void ServerStartFailsWhenThePortIsTaken()
        {
            var port = freePort();
            var first = new GxPHTTPServer(new DBAPI(folder));
            first.start(false, port, true);
            try
            {
                // The second server shares the first one's DBAPI, so the failure can come only
                // from the taken port.
                Assert.Throws<HttpListenerException>(() => new GxPHTTPServer(first.cfr).start(false, port, true));
            }
            finally
            {
                // Stopping in finally frees the port even when the assertion fails.
                first.stop();
            }
        }
    }
}
