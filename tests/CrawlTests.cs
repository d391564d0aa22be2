/*
 * Checks which root folders and subfolders the exporter builds for a given set of options. The
 * first test switches on every optional root kind against the shared server and inspects each
 * root's children. The other tests start a separate server from crawl.json and compare exporters
 * connected with different options. That tree holds a profile folder, an unreadable assignment and
 * a container that the crawl reaches twice.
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
    /// <summary>The root folders and the folder crawl.</summary>
    [Collection("server")]
    public class CrawlTests
    {
        private readonly ServerFixture _server;

        public CrawlTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void RootsHoldEveryKindTheOptionsSwitchOn()
        {
            // The id file names one item. The root built from it takes the file's name without its
            // extension, as the expected list shows.
            string idFile = Path.GetTempFileName();
            File.WriteAllText(idFile, "3001\n");
            ContentServerExporter exporter = _server.Connect(o =>
            {
                o.ExportPersonalWorkSpaces = true;
                o.ExportMyAssignments = true;
                o.ExportDocumentTemplates = true;
                o.ItemIdFilePath = idFile;
                o.AdditionalRootFolders.Add("3002");
                // An additional root may be given as a plain id or as a browse URL carrying objId.
                // Both end up as children of the Direct Roots root, as the assertion on its
                // subfolders shows.
                o.AdditionalRootFolders.Add(_server.Server.CgiUrl + "?objId=3700&objAction=browse");
            });

            Folder[] roots = exporter.GetRootFolders();

            // Both sides are sorted by name, so the order in which the exporter returns its roots
            // does not matter.
            Assert.Equal(new[] { "Enterprise", "Personal Workspaces", "My Assignments", "Direct Roots", "Document Templates",
                    Path.GetFileNameWithoutExtension(idFile) }.OrderBy(n => n),
                roots.Select(r => r.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Contract Approval", "Specs" },
                exporter.GetSubFolders(roots.Single(r => r.Name == "Direct Roots")).Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "admin" }, exporter.GetSubFolders(roots.Single(r => r.Name == "Personal Workspaces")).Select(f => f.Name));
            Assert.Contains(exporter.GetSubFolders(roots.Single(r => r.Name == "My Assignments")), f => f.Name == "Review contract");
            Assert.Equal(new[] { "Letters" }, exporter.GetSubFolders(roots.Single(r => r.Name == "Document Templates")).Select(f => f.Name));
        }

        [Fact]
        public void CrawlTakesPlainFoldersAndEachKindItsOptionAllows()
        {
            using (Server server = ServerFixture.Start("crawl.json"))
            {
                // The two exporters on the same server differ in ExportProjectProfiles, so the
                // Profile folder shows up only in the first. The second exporter also turns on My
                // Assignments for the checks further down.
                ContentServerExporter withProfiles = _server.Connect(server, o => o.ExportProjectProfiles = true);
                ContentServerExporter exporter = _server.Connect(server, o => { o.ExportProjectProfiles = false; o.ExportMyAssignments = true; });

                Assert.Equal(new[] { "Archive", "Profile", "Shared" },
                    withProfiles.GetSubFolders(withProfiles.GetRootFolders().Single(r => r.Id == "2000")).Select(f => f.Name));
                Folder[] folders = exporter.GetSubFolders(exporter.GetRootFolders().Single(r => r.Id == "2000"));
                Assert.Equal(new[] { "Archive", "Shared" }, folders.Select(f => f.Name));
                // Indexing folders[0] relies on Archive coming first, which the assertion just
                // above has already pinned down.
                Assert.Equal(new[] { "Reports" }, exporter.GetSubFolders(folders[0]).Select(f => f.Name));
                // The unreadable assignment is reported by the folder and the item listing of My Assignments.
                Folder assignments = exporter.GetRootFolders().Single(r => r.Name == "My Assignments");
                // The unreadable assignment yields no subfolders and no items; the failure appears
                // only in the report.
                Assert.Empty(exporter.GetSubFolders(assignments));
                Assert.Empty(exporter.GetFolderItems(assignments, new PropertyValuePair[0], false, int.MaxValue));
                // The count must be exactly two, one entry per listing. Contains on ToString lets
                // the text sit anywhere in the entry.
                Assert.Equal(2, exporter.ExecutionReport.Entries.Count(e => e.ToString().Contains("Could not read an assignment.")));
            }
        }

        [Theory]
        [InlineData(ContentServerDuplicateContainersExportOption.ExportAsLink, true)]
        [InlineData(ContentServerDuplicateContainersExportOption.NeverExport, false)]
        public void ContainerMetTwiceBecomesALinkOrIsLeftOut(ContentServerDuplicateContainersExportOption option, bool linked)
        {
            using (Server server = ServerFixture.Start("crawl.json"))
            {
                ContentServerExporter exporter = _server.Connect(server, o => o.ContentServerDuplicateContainersExportOption = option);
                Folder[] folders = exporter.GetSubFolders(exporter.GetRootFolders().Single(r => r.Id == "2000"));
                // Crawling Archive first makes the exporter meet the Reports container there. The
                // visit under Shared is therefore the second one.
                exporter.GetSubFolders(folders.Single(f => f.Name == "Archive"));

                Folder shared = folders.Single(f => f.Name == "Shared");
                // Under either option the duplicate is not crawled again as a subfolder. The
                // option only decides whether a link document for it is added to Shared.
                Assert.Empty(exporter.GetSubFolders(shared));
                // The link carries the container's name with an .ASPX suffix and is flagged as
                // created during the folder crawl.
                Assert.Equal(linked, shared.Documents.Any(d => d.IsCreatedDuringFolderCrawl && d.Name == "Reports.ASPX"));
            }
        }
    }
}
