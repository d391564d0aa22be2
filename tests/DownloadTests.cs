/*
 * Checks that the exporter writes item content into a temporary output directory. It covers each
 * version's bytes, .ASPX redirect files for links and generations, a form rendered to PDF, task
 * attachments, and the false result and report entry of a failed download. Downloaded files are
 * compared with what the stub's own data holds for the same node and version, read through the
 * Content helper. Items are found by walking from root 2000 to a named child folder through the
 * private helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.Utilities;
using Talnelio.Common.EcmExporter;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class DownloadTests
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own directory
        /// under the temp path and file names cannot collide between tests.
        /// </summary>
        private readonly string _output = Path.Combine(Path.GetTempPath(), "DownloadTests-" + Guid.NewGuid());

        public DownloadTests(ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_output);
        }

        /// <summary>
        /// Single throws if the root or the named child is absent or not unique, which fails the
        /// test at that point.
        /// </summary>
        private static Folder Child(ContentServerExporter exporter, string name) =>
            exporter.GetSubFolders(exporter.GetRootFolders().Single(r => r.Id == "2000")).Single(f => f.Name == name);

        /// <summary>
        /// Takes an empty filter, false and int.MaxValue, the same arguments the other test classes
        /// pass when listing a folder's items.
        /// </summary>
        private static Item[] Items(ContentServerExporter exporter, Folder folder) =>
            exporter.GetFolderItems(folder, new PropertyValuePair[0], false, int.MaxValue);

        /// <summary>The newest version of Contract.txt, as the exporter lists it.</summary>
        private static Document Contract(ContentServerExporter exporter) =>
            Items(exporter, Child(exporter, "Projects")).OfType<Document>().First(d => d.Name == "Contract.txt");

        /// <summary>
        /// Reads the expected bytes straight from the stub's data, bypassing the exporter; the out
        /// value is ignored.
        /// </summary>
        private byte[] Content(int id, int version) => _server.Server.Data.Content(_server.Server.Data.Node(id), version, out _);

        [Fact]
        public void EveryVersionOfADocumentDownloadsItsBytes()
        {
            ContentServerExporter exporter = _server.Connect(o => o.ExportVersions = true);
            Folder projects = Child(exporter, "Projects");
            Document[] versions = Items(exporter, projects).OfType<Document>().Where(d => d.Name == "Contract.txt").ToArray();

            Assert.Equal(3, versions.Length);
            foreach (Document version in versions)
            {
                // The version number serves both as the target file name and as the version to
                // read back from the stub.
                string number = version.GetPropertyValue(ContentServerProperties.VersionNumberProperty).ToString();
                // The error text is passed as the assertion message, so a failing run shows why
                // the download failed.
                Assert.True(exporter.DownloadItem(projects, version, _output, number, out string error), error);
                Assert.Equal(Content(3001, int.Parse(number)), File.ReadAllBytes(Path.Combine(_output, number)));
            }
        }

        [Fact]
        public void LinksAndGenerationsAreWrittenAsAspxRedirects()
        {
            ContentServerExporter exporter = _server.Connect(o =>
            {
                o.ExportLinksAndAliasesAsFiles = true;
                o.ExportGenerationAsFiles = true;
            });
            Folder projects = Child(exporter, "Projects");
            // The filter on the .ASPX suffix must pick exactly three documents from Projects.
            Document[] links = Items(exporter, projects).OfType<Document>().Where(d => d.Name.EndsWith(".ASPX")).ToArray();

            Assert.Equal(3, links.Length);
            foreach (Document link in links)
            {
                Assert.True(exporter.DownloadItem(projects, link, _output, link.Name, out string error), error);
                string url = link.GetPropertyValue(ContentServerProperties.UrlProperty).ToString();
                // The URL property appears in the file XML-escaped, so each & of its query string
                // is written as &amp;.
                Assert.Contains("<mso:URL msdt:dt=\"string\">" + url.Replace("&", "&amp;") + "</mso:URL>", File.ReadAllText(Path.Combine(_output, link.Name)));
            }

            // Beyond the escaped URL, an external link keeps its own target, and an alias points
            // at its original item through objId.
            Assert.Contains("http://localhost/intranet/handbook", File.ReadAllText(Path.Combine(_output, "Intranet handbook.ASPX")));
            Assert.Contains("objId=3001", File.ReadAllText(Path.Combine(_output, "Contract shortcut.ASPX")));
        }

        [Fact]
        public void FormIsRenderedToPdfWithTheSignInCookie()
        {
            // The PDF rendering is tied to the sign-in cookie, so the cookie is cached before
            // connecting.
            _server.SignInAndCacheCookie();

            ContentServerExporter exporter = _server.Connect(o => o.ExportForms = true);
            Folder projects = Child(exporter, "Projects");
            Document form = Items(exporter, projects).OfType<Document>().Single(d => d.Name == "Travel request.pdf");

            Assert.True(exporter.DownloadItem(projects, form, _output, "Travel request.pdf", out string error), error);
            // Only the first four bytes are checked, which form the PDF file signature.
            Assert.Equal("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(_output, "Travel request.pdf")), 0, 4));
        }

        [Fact]
        public void TaskAttachmentsAndTheirUrlsComeFromTheServer()
        {
            ContentServerExporter exporter = _server.Connect(o => o.ExportAttachments = true);
            Folder[] folders = exporter.GetSubFolders(exporter.GetRootFolders().Single(r => r.Id == "2000"));
            Item task = Items(exporter, folders.Single(f => f.Name == "Release Tasks")).Single(i => i.Name == "Write release notes");
            Item news = Items(exporter, folders.Single(f => f.Name == "News Channel")).Single(i => i.Name == "Release 2.0 is out");
            // The test creates the relative folder task under the output directory before the
            // attachments are written into it.
            Directory.CreateDirectory(Path.Combine(_output, "task"));

            Assert.True(exporter.DownloadAttachments(task, _output, "task", true));
            Attachment attachment = task.Attachments.Single();
            Assert.Equal("checklist.txt", attachment.Title);
            // PhysicalPath is relative to the output root, so it is combined with _output to find
            // the written file.
            Assert.Equal(Content(3403, 1), File.ReadAllBytes(Path.Combine(_output, attachment.PhysicalPath)));
            // GetCsAttachmentsOfItem returns HTML markup with anchor links, here one to the linked
            // Contract node.
            Assert.Contains("objId=3001", exporter.GetCsAttachmentsOfItem(task));
            Assert.Contains(">Contract link</a>", exporter.GetCsAttachmentsOfItem(task));
            // The URL must end with the doc.fetch query for node 3302 at version 1, followed by a
            // comma and the file name banner.svg.
            Assert.EndsWith("?func=doc.fetch&nodeId=3302&vernum=1, banner.svg", exporter.GetAttachmentUrl(news, "3302", "image", "banner"));
        }

        [Fact]
        public void FailedDownloadEndsInFalseAndAReportEntry()
        {
            ContentServerExporter exporter = _server.Connect(o => o.ExportVersions = true);
            Document version = Contract(exporter);

            // A version the server does not have is not retried.
            version.SetItemPropertyValue(ContentServerProperties.VersionNumberProperty, 99);
            Assert.False(exporter.DownloadItem(version.Parent, version, _output, "missing", out string error));
            Assert.Contains("404", error);

            // A 500 is retried until the attempts run out.
            using (ContentServerStub.Server server = ServerFixture.Start("sample.json"))
            {
                ContentServerExporter other = _server.Connect(server, o => o.ExportVersions = true);
                Document current = Contract(other);
                ((Newtonsoft.Json.Linq.JArray)server.Data.Node(3001)["versions"]).Add(new Newtonsoft.Json.Linq.JObject { ["version_number"] = 7 });
                current.SetItemPropertyValue(ContentServerProperties.VersionNumberProperty, 7);
                Assert.False(other.DownloadItem(current.Parent, current, _output, "broken", out error));
                Assert.Equal("Max retry count exceeded.", error);
            }

            // A 401 renews the ticket before the retry.
            using (ContentServerStub.Server server = ServerFixture.StartWithShortTickets())
            {
                ContentServerExporter shortLived = _server.Connect(server, o => o.ExportVersions = true);
                Document current = Contract(shortLived);
                // Waits out the short ticket, so the download's first request is refused.
                System.Threading.Thread.Sleep(1500);
                Assert.True(shortLived.DownloadItem(current.Parent, current, _output, "renewed", out error), error);
            }

            // Only the first exporter's report is checked here. The 404 download above is the only
            // failed call made on that exporter.
            Assert.Contains(exporter.ExecutionReport.Entries, e => e.ToString().Contains("Failed Downloading item"));
        }
    }
}
