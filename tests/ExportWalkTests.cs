/*
 * Walks an export the way a host would after connecting: the roots, the subfolders of root 2000,
 * and the items of that root and of each subfolder. It then checks that the Projects folder, a
 * Contract document and at least one property set turned up.
 */
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmExporter;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class ExportWalkTests
    {
        private readonly ServerFixture _server;

        public ExportWalkTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ConnectThenWalkRootsFoldersAndItems()
        {
            ContentServerExporter exporter = _server.Connect();

            Folder[] roots = exporter.GetRootFolders();
            Folder enterprise = roots.Single(r => r.Id == "2000");
            Folder[] folders = exporter.GetSubFolders(enterprise);
            // The root's own items are collected too, not only those of its subfolders.
            var items = new List<Item>(exporter.GetFolderItems(enterprise, new PropertyValuePair[0], false, int.MaxValue));
            foreach (Folder folder in folders)
            {
                items.AddRange(exporter.GetFolderItems(folder, new PropertyValuePair[0], false, int.MaxValue));
            }

            Assert.Contains(folders, f => f.Name == "Projects");
            Assert.Contains(items, i => i is Document && i.Name.StartsWith("Contract"));
            Assert.NotEmpty(exporter.GetPropertiesSets());
        }
    }
}
