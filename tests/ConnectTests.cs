/*
 * Checks how the exporter opens and drops a session against the shared stub server. It covers a
 * normal connect, test and close; a wrong password and absent options, both of which must fail and
 * leave a report; and a ticket that expires mid-session. Each test gets the collection's
 * ServerFixture through its constructor. The ticket test also starts a second server of its own,
 * whose tickets expire quickly.
 */
using System;
using System.IO;
using System.Linq;
using ContentServerStub;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmExporter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Test classes in the "server" collection share one ServerFixture instance, and xUnit does not
    /// run them in parallel with each other.
    /// </summary>
    [Collection("server")]
    public class ConnectTests
    {
        private readonly ServerFixture _server;

        public ConnectTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ConnectTestConnectionAndClose()
        {
            ContentServerExporter exporter = _server.Connect();

            Assert.True(exporter.IsConnected);
            Assert.True(exporter.TestConnection(out string message));
            // A successful test leaves the message empty, not null.
            Assert.Equal(string.Empty, message);
            exporter.Close();
            Assert.False(exporter.IsConnected);
        }

        [Fact]
        public void WrongPasswordAndMissingOptionsAreReported()
        {
            CustomOptions options = _server.Options("wrong");
            var exporter = new ContentServerExporter { CustomOptions = options };
            var unconfigured = new ContentServerExporter();
            // A sign-in cookie is cached first. The later check, that no cookie file exists for
            // this URL, is therefore about what the failed connect leaves behind.
            _server.SignInAndCacheCookie();

            Assert.ThrowsAny<Exception>(() => exporter.Connect(options.WebFullCgiUrl, "admin", "wrong", true));
            Assert.False(File.Exists(Talnelio.Common.Utils.GetTalnelioSiteCookie(options.WebFullCgiUrl)));
            Assert.False(exporter.TestConnection(out string message));
            Assert.Equal("User is not authorized to connect server.", message);
            // An exporter without CustomOptions returns false instead of throwing, and gives the
            // reason in its execution report.
            Assert.False(unconfigured.Connect(null, null, null, true));
            Assert.Contains(unconfigured.ExecutionReport.Entries, e => e.Message == "No custom options were specified");
        }

        /// <summary>
        /// The tests' app config has no ContentServerApiRetryAttempts, so this also shows that the retry budget keeps its
        /// default: with none, no request would be sent at all.
        /// </summary>
        [Fact]
        public void ExpiredTicketIsRenewedAndTheRequestRepeated()
        {
            // This second server is its own instance and is disposed at the end of the using
            // block. The fixture's Connect(server) binds the exporter to it.
            using (Server server = ServerFixture.StartWithShortTickets())
            {
                ContentServerExporter exporter = _server.Connect(server);

                // The pause outlasts the short ticket lifetime. The root listing is then sent with
                // an expired ticket, and it passes only if the exporter renews the ticket and
                // repeats the request.
                System.Threading.Thread.Sleep(1500);

                Assert.Contains(exporter.GetRootFolders(), f => f.Id == "2000");
            }
        }
    }
}
