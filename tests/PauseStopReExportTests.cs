/*
 * Checks that a connected exporter can be paused, resumed and stopped while it lists folders and
 * items, and that a partial re-export, fed by an earlier run's HTML report, lists only what that
 * report marks as failed. Each test makes its own connection through the shared fixture. The pause
 * tests run the listing call on a worker task. The test thread then sees that the call has not
 * finished and releases it with Resume or Stop. The re-export tests configure the exporter through
 * PartialExporter and then walk from its roots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Xunit;

namespace Tests
{
    /// <summary>Pause, resume and stop of a running export; the re-export of what failed in a previous run.</summary>
    [Collection("server")]
    public class PauseStopReExportTests
    {
        /// <summary>
        /// One server instance, shared by every test class in the "server" collection.
        /// </summary>
        private readonly ServerFixture _server;

        public PauseStopReExportTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Picks the root with id "2000". Single fails the test if that root is missing or appears
        /// twice.
        /// </summary>
        private static Folder Enterprise(ContentServerExporter exporter) =>
            exporter.GetRootFolders().Single(r => r.Id == "2000");

        private static Item[] Items(ContentServerExporter exporter, Folder folder) =>
            exporter.GetFolderItems(folder, new PropertyValuePair[0], false, int.MaxValue);

        /// <summary>An exporter re-exporting, under the direct root Projects, what failed in the previous run's reports.</summary>
        private ContentServerExporter PartialExporter(string previousReportFolder)
        {
            // Adds "3000" as an extra root and exports only that folder. The report rows below use
            // paths under /Direct Roots/Projects, which this root matches.
            ContentServerExporter exporter = _server.Connect(o => o.AdditionalRootFolders.Add("3000"));
            exporter.IsPartialMigration = true;
            exporter.PreviousRePortLoacation = previousReportFolder;
            exporter.FoldersToExport = new[] { "3000" };
            return exporter;
        }

        [Fact]
        public void StopEndsAPausedCrawlAndReportsIt()
        {
            // Counts Enterprise's subfolders on separate connections that are never paused. The
            // stopped crawl is compared against this full count.
            int allFolders = _server.Connect().GetSubFolders(Enterprise(_server.Connect())).Length;
            ContentServerExporter exporter = _server.Connect();
            Folder enterprise = Enterprise(exporter);

            // Pausing before the crawl starts should hold it back, so the 500 ms wait is expected
            // to time out.
            exporter.Pause();
            Task<Folder[]> crawl = Task.Run(() => exporter.GetSubFolders(enterprise));
            Assert.False(crawl.Wait(500));
            // Stop has to release the paused crawl: it must finish within 30 s, return fewer
            // folders than the full count and leave the stop message in the returned report.
            IExecutionReport report = exporter.Stop();

            Assert.True(crawl.Wait(30000));
            Assert.True(crawl.Result.Length < allFolders);
            Assert.Contains(report.Entries, e => e.Message == "Execution stopped by user");
        }

        [Fact]
        public void PauseBlocksTheListingUntilResume()
        {
            ContentServerExporter exporter = _server.Connect();
            Folder projects = exporter.GetSubFolders(Enterprise(exporter)).Single(f => f.Name == "Projects");
            // The host event starts signalled. After Pause the test expects the exporter to have
            // reset it, so WaitOne(0) returns false.
            var hostEvent = new ManualResetEvent(true);
            ((IEcmXmlStoreExporter)exporter).SetMRE(hostEvent);

            exporter.Pause();
            Task<Item[]> listing = Task.Run(() => Items(exporter, projects));
            Assert.False(listing.Wait(500));
            Assert.False(hostEvent.WaitOne(0));
            // After Resume the held listing must complete and return the full contents of
            // Projects, including Contract.txt.
            exporter.Resume();

            Assert.True(listing.Wait(30000));
            Assert.Contains(listing.Result, i => i.Name == "Contract.txt");
        }

        [Fact]
        public void ReExportTakesOnlyTheFailedFolderAndFile()
        {
            string previous = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // The report holds two failed rows under /Direct Roots/Projects, the folder Specs and
            // the document notes.txt. The third cell carries the error and the fourth the kind.
            File.WriteAllText(Path.Combine(previous, "Exporter_Report_1.html"), "<table>" +
                "<tr><td>Specs</td><td>/Direct Roots/Projects/Specs</td><td evc='1'>timeout</td><td>Folder</td></tr>" +
                "<tr><td>notes.txt</td><td>/Direct Roots/Projects/notes.txt</td><td evc='1'>timeout</td><td>Document</td></tr></table>");
            ContentServerExporter exporter = PartialExporter(previous);

            // Breadth-first walk from the roots that collects the items of every folder reached.
            // Names are compared after Distinct and sorting, so order and repeats do not matter.
            var items = new List<Item>();
            var queue = new Queue<Folder>(exporter.GetRootFolders());
            while (queue.Count > 0)
            {
                Folder folder = queue.Dequeue();
                exporter.GetSubFolders(folder).ToList().ForEach(queue.Enqueue);
                items.AddRange(Items(exporter, folder));
            }

            // Expected are notes.txt and the two files under the failed Specs folder. Nothing else
            // from Projects may appear, so Contract.txt must be absent.
            Assert.Equal(new[] { "notes.txt", "Quarterly report.eml", "Spec.md" }, items.Select(i => i.Name).Distinct().OrderBy(n => n));
        }

        [Fact]
        public void ReExportWithoutAPreviousReportFolderExportsNothing()
        {
            // Points at a new temp path that is never created, so there is no earlier report. The
            // single root still resolves to one folder, but that folder yields no subfolders and
            // no items.
            ContentServerExporter exporter = PartialExporter(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            Folder projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single();

            Assert.Empty(exporter.GetSubFolders(projects));
            Assert.Empty(Items(exporter, projects));
        }
    }
}
