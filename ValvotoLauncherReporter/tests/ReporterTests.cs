/*
 * Checks the reporter's Main against a ReportServer on loopback. MID must equal the machine-id
 * file's text, and both report calls must post the given values as JSON to the expected path. A
 * refused key must yield the string "False", not an exception. Results are compared as the strings
 * "True" and "False".
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Valvoto.Launcher.Reporter.Tests
{
    public class ReporterTests
    {
        private const string Key = "test-key";

        [Fact]
        public void MID_IsThisMachinesId()
        {
            // Takes the first of the two usual machine-id locations that exists; First throws
            // where neither does, so this test needs a Linux machine with a machine id.
            string idFile = new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }.First(File.Exists);
            Assert.Equal(File.ReadAllText(idFile).Trim(), Main.MID);
        }

        [Fact]
        public async Task ReportSysMetrics_PostsWhatTheCallerPassed()
        {
            using var server = new ReportServer(Key);
            // A real sleep process lets ReportSysMetrics find a running process named "sleep",
            // whose pid must appear in game_processes; finally kills it so it doesn't outlive a
            // failing test.
            using var client = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
            try
            {
                var result = await Main.ReportSysMetrics(Key, server.Url, "sleep", "hello", "1.2.3", "steam", "launcher");

                Assert.Equal("True", result["response"]);
                Assert.Equal(Main.MID, result["mid"]);
                // Assert.Single fails on zero or several kept posts, so the call must send exactly
                // one request.
                var (path, body) = Assert.Single(server.Accepted);
                Assert.Equal("/report", path);
                var report = JObject.Parse(body);
                Assert.Equal(Key, (string)report["token"]);
                Assert.Equal("1.2.3", (string)report["launcher_version"]);
                var metrics = report["metrics"];
                Assert.Equal("hello", (string)metrics["message"]);
                Assert.Contains(metrics["game_processes"], p => (string)p["pid"] == client.Id.ToString());
                Assert.Equal("steam", (string)metrics["client_version"][0]["steam_appid"]);
                Assert.Equal("launcher", (string)metrics["client_version"][0]["launcher_appid"]);
            }
            finally
            {
                client.Kill();
            }
        }

        [Fact]
        public async Task ReportSysMetrics_WithoutProcessOrVersions_SendsNullForBoth()
        {
            using var server = new ReportServer(Key);

            var result = await Main.ReportSysMetrics(Key, server.Url);

            Assert.Equal("True", result["response"]);
            var metrics = JObject.Parse(server.Accepted.Single().Body)["metrics"];
            Assert.Equal(JTokenType.Null, metrics["game_processes"].Type);
            Assert.Equal(JTokenType.Null, metrics["client_version"].Type);
        }

        [Fact]
        public async Task ReportMID_PostsToRequestsWithTheBearerToken()
        {
            using var server = new ReportServer(Key);

            string result = await Main.ReportMID(Key, server.Url, "sleep", "hello");

            Assert.Equal("True", result);
            var (path, body) = Assert.Single(server.Accepted);
            // The MID report goes to the given URL plus /requests, while ReportSysMetrics posts to
            // the URL itself.
            Assert.Equal("/report/requests", path);
            var report = JObject.Parse(body);
            Assert.Equal(Main.MID, (string)report["mid"]);
            Assert.Equal("hello", (string)report["metrics"]["message"]);
        }

        [Fact]
        public async Task RefusedKeyOrToken_GivesFalse()
        {
            using var server = new ReportServer("another-key");

            var metrics = await Main.ReportSysMetrics(Key, server.Url);
            string mid = await Main.ReportMID(Key, server.Url);

            Assert.Equal("False", metrics["response"]);
            Assert.Equal(Main.MID, metrics["mid"]);
            Assert.Equal("False", mid);
            // Nothing is queued because ReportServer keeps only accepted requests; MID is still
            // returned alongside a refused metrics report.
            Assert.Empty(server.Accepted);
        }
    }
}
