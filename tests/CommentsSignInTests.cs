/*
 * Runs three tests against the server fixture, which xUnit shares with every class in the "server"
 * collection. The first test signs in and caches the cookie, then connects with comments exported
 * and reads the comments in the Projects folder. The second test writes a cookie that has already
 * expired to a cache file and expects the authenticator to give no container. The third test runs
 * the downloader form once against a good URL and once against a bad one, and checks the dialog
 * results and the saved page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.WebAuth;
using Xunit;

namespace Tests
{
    /// <summary>The LLCookie from the sign-in form, kept in the cookie cache, and the comments it opens.</summary>
    [Collection("server")]
    public class CommentsSignInTests
    {
        private readonly ServerFixture _server;

        public CommentsSignInTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void CachedCookieConnectsAndListsCommentsWithReplyAndNodeLink()
        {
            _server.SignInAndCacheCookie();
            ContentServerExporter exporter = _server.Connect(o => o.ExportComments = true);
            Folder enterprise = exporter.GetRootFolders().Single(r => r.Id == "2000");
            Folder projects = exporter.GetSubFolders(enterprise).Single(f => f.Name == "Projects");

            Item[] items = exporter.GetFolderItems(projects, new PropertyValuePair[0], false, int.MaxValue);

            // Open(3001) gives "<CgiUrl>?func=ll&objId=3001&objAction=Open", the same link the
            // expected comment texts below embed.
            string Open(int id) => $"{_server.Server.CgiUrl}?func=ll&objId={id}&objAction=Open";
            // This is object.Equals on boxed values, so an item counts only if its type property
            // is a boxed int equal to -6; a long or a string -6 would not match.
            string[] comments = items.Where(i => Equals(i.GetPropertyValue(ContentServerProperties.ItemTypeProperty), -6))
                .Select(i => i.GetPropertyValue(ContentServerProperties.ContentProperty).ToString()).ToArray();
            Assert.Contains(items, i => i.Name.StartsWith("3001_Contract.txt"));
            Assert.Contains("Please review section 2 before signing.", comments);
            Assert.Contains($"commented on <a href='{Open(3001)}'>Contract.txt</a>" + Environment.NewLine +
                            "Reviewed, section 2 is fine; the error in it is mended.", comments);
            Assert.Contains(comments, c => c.StartsWith($"<span class='OTCSP_nodeLink' url='{Open(3003)}'>Spec.md</span><a href='{Open(3003)}'>Spec.md</a>"));
        }

        [Fact]
        public void ExpiredCookieInCacheIsNotUsed()
        {
            string file = Path.GetTempFileName();
            var site = new Uri("http://127.0.0.1:18556/otcs/cs.exe");
            var jar = new CookieContainer();
            jar.Add(new Cookie("LLCookie", "old", "/", site.Host) { Expires = DateTime.Now.AddSeconds(1) });
            CookieContainerHelpers.WriteCookiesToDisk(file, jar);
            // The cookie expires one second after it was made, so sleeping for 1.5 seconds leaves
            // it expired, with half a second to spare, before the cache is loaded.
            Thread.Sleep(1500);
            // A declined prompt stands for the browser sign-in, which these machines cannot run.
            var auth = new SeleniumAuthenticator { UseCache = true, CacheLocation = file, Prompt = () => false };

            auth.LoadCookies();

            // The only cached cookie has expired and the prompt declines, so no container is
            // expected.
            Assert.Null(auth.GetAuthenticatedCookieContainer(null, new[] { new KeyValuePair<Uri, string>(site, "LLCookie") }));
        }

        [Fact]
        public void DownloaderFormWritesTheFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");

            using (var form = new TalnelioDownloaderForm(_server.Server.CgiUrl, file))
            {
                Assert.Equal(DialogResult.OK, form.ShowDialog());
            }
            // The failing run writes to its own file, so the first file is not touched and the
            // check below still reads the page the first form saved.
            using (var form = new TalnelioDownloaderForm(_server.Server.CgiUrl + "/missing", file + ".missing"))
            {
                Assert.Equal(DialogResult.Abort, form.ShowDialog());
            }

            Assert.Contains("Sign in", File.ReadAllText(file));
        }
    }
}
