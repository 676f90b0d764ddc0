using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Zallezo.Tests
{
    /// <summary>Zallezo.Update against the stand-in server on a loopback port.</summary>
    public partial class ZallezoTests
    {
        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; the probe stops at once so the server can
            // listen there, though another program could take the port in between.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static HttpListener StartServer(out string host)
        {
            int port = FreePort();
            host = "ZallezoHost=http://localhost:" + port;
            return ZallezoServer.Server.Start(port, Path.Combine(AppContext.BaseDirectory, "app.json"));
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void UpdateWritesNewerGroupsThatANewInitKeeps(string useMemDB)
        {
            string host;
            using (StartServer(out host))
            {
                Start("en-US", host, "ZallezoUseMemDB=" + useMemDB);
                Text title = AddText("title", "Hello");

                Assert.True(BranoVex.Zallezo.Update());
                Assert.Equal("Welcome back", title.text);
                Assert.Equal("One apple", BranoVex.Zallezo.GetQuantityString("apples", 1, "x"));
                Assert.True(BranoVex.Zallezo.SetLanguage("fr"));
                Assert.Equal("Bienvenue", title.text);
            }

            // Init runs again with no host, so Bienvenue can only come from what the earlier
            // Update and SetLanguage stored, with either value of ZallezoUseMemDB.
            Start("en-US", "ZallezoUseMemDB=" + useMemDB);
            Assert.Equal("Bienvenue", BranoVex.Zallezo.GetString("title", "Hello"));
            Assert.True(BranoVex.Zallezo.SetLanguage("de"));
            Assert.Equal("Willkommen zurück", BranoVex.Zallezo.GetString("title", "Hello"));
        }

        [Fact]
        public void UpdateFetchesOnlyTheLanguagesAndGroupsOfTheSettings()
        {
            string host;
            using (StartServer(out host))
            {
                // FR is turned into fr by the settings, so the server sends only French and only
                // its default group: English keeps the bundled Welcome, and fr becomes a supported
                // language only through this fetch.
                Start("en-US", host, "ZallezoUpdateLanguages=FR", "ZallezoUpdateGroups=default");
                Assert.True(BranoVex.Zallezo.Update());
            }

            Assert.Equal("Welcome", BranoVex.Zallezo.GetString("title", "Hello"));
            Assert.True(BranoVex.Zallezo.SetLanguage("fr"));
            Assert.Equal("Bienvenue", BranoVex.Zallezo.GetString("title", "Hello"));
            Assert.Equal("One apple", BranoVex.Zallezo.GetQuantityString("apples", 1, "x"));
        }

        [Fact]
        public void MalformedEntriesAreRolledBackAndALaterUpdateWrites()
        {
            string app = Path.Combine(AppContext.BaseDirectory, "app.json");
            string broken = Path.Combine(Application.persistentDataPath, "broken.json");
            // One entry object becomes a plain string, so the answer is rejected; the title
            // staying Welcome shows that nothing of it was kept.
            File.WriteAllText(broken, File.ReadAllText(app).Replace("{ \"v\": \"Start game\" }", "\"broken\""));
            int port = FreePort();
            Start("en-US", "ZallezoHost=http://localhost:" + port);
            using (ZallezoServer.Server.Start(port, broken))
            {
                Assert.False(BranoVex.Zallezo.Update());
                Assert.Equal("Welcome", BranoVex.Zallezo.GetString("title", "Hello"));
            }
            using (ZallezoServer.Server.Start(port, app))
                Assert.True(BranoVex.Zallezo.Update());

            Start("en-US");
            Assert.Equal("Welcome back", BranoVex.Zallezo.GetString("title", "Hello"));
        }

        [Fact]
        public void FailedUpdateLeavesTheStrings()
        {
            string host;
            using (StartServer(out host))
            {
                // The extra path makes the request miss the app's path, so the server answers 404
                // and the title keeps its earlier translation.
                Start("en-US", host + "/elsewhere");
                Text title = AddText("title", "Hello");
                Assert.False(BranoVex.Zallezo.Update());
                Assert.Equal("Welcome", title.text);
            }

            // The server is disposed by now, so the request to the same host cannot connect, and
            // the failure is logged through ALLog.
            Start("en-US", host);
            Assert.False(BranoVex.Zallezo.Update());
            Assert.Equal("Welcome", BranoVex.Zallezo.GetString("title", "Hello"));
            Assert.Contains("Zallezo - ERROR: Update from", log.ToString());
        }
    }
}
