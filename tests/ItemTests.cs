/*
 * Checks the items the exporter lists in folders of the stub's tree, and their metadata, under
 * different options. Every test goes through the private Items helper. That helper connects a
 * fresh exporter with the given option changes, walks from root 2000 down a path of folder names
 * and lists that folder's items. Value then reads a property by its title. Two tests first write
 * an id file or a delta file to a temp path, and one starts a separate server whose data is
 * changed before it starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentServerStub;
using Newtonsoft.Json.Linq;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmContentServerExporter.ContentServerProperty;
using Talnelio.Common.EcmContentServerExporter.CustomOptionsWizard;
using Talnelio.Common.EcmExporter;
using Xunit;

namespace Tests
{
    /// <summary>The items of a folder and their metadata.</summary>
    [Collection("server")]
    public class ItemTests
    {
        private readonly ServerFixture _server;

        public ItemTests(ServerFixture server)
        {
            _server = server;
        }

        [Theory]
        [InlineData(true, "", new[] { 3, 2, 1 })]
        [InlineData(true, "2", new[] { 3, 2 })]
        [InlineData(false, "", new[] { 3 })]
        public void DocumentsComeWithTheVersionsTheOptionsAsk(bool exportVersions, string maxVersionNumber, int[] versions)
        {
            // An empty MaxVersionNumber sets no cap, so all three versions come back, newest
            // first. A value of "2" keeps the newest two, and with versions off only version 3 is
            // listed.
            Item[] items = Items(o => { o.ExportVersions = exportVersions; o.MaxVersionNumber = maxVersionNumber; }, "Projects");

            Assert.Equal(versions, items.Where(i => i.Name == "Contract.txt").Select(i => Convert.ToInt32(Value(i, "Version Number"))));
            // Major Version Number is checked on a second document, with versions off.
            Item spec = Items(o => o.ExportVersions = false, "Projects", "Specs").Single(i => i.Name == "Spec.md");
            Assert.Equal(1, Convert.ToInt32(Value(spec, "Major Version Number")));
        }

        [Fact]
        public void AliasesUrlsGenerationsAndCollectionMembersAreLinks()
        {
            Item[] items = Items(null, "Projects");

            // Each link kind is listed under its own name; the generation name gets a suffix with
            // its number.
            Assert.Contains(items, i => i.Name == "Contract shortcut");
            Assert.Contains(items, i => i.Name == "Intranet handbook");
            Assert.Contains(items, i => i.Name == "Contract.txt (generation 2)");
            // Collection members are listed with a (collected) suffix, so the match is on the
            // prefix only.
            Assert.Contains(Items(null, "Favourites"), i => i.Name.StartsWith("Contract (collected)"));
        }

        [Fact]
        public void EmailsInEmailAndPlainFolders()
        {
            Item[] mail = Items(null, "Project Mail");
            Item invitation = mail.Single(i => Value(i, "Subject") as string == "Kick-off invitation");

            Assert.Equal("admin@example.com", Value(invitation, "From"));
            Assert.Equal(new DateTime(2020, 1, 10, 8, 0, 5), Convert.ToDateTime(Value(invitation, "Received")));
            // Project Mail must list exactly two items.
            Assert.Equal(2, mail.Length);
            Item plain = Items(null, "Projects", "Specs").Single(i => i.Name == "Quarterly report.eml");
            // A mail in a plain folder is still listed with the same item type that the stub data
            // uses for emails.
            Assert.Equal(749, Convert.ToInt32(Value(plain, "Item Type")));
        }

        [Fact]
        public void DiscussionTopicsComeWithNestedReplies()
        {
            Item[] items = Items(o => o.ExportDiscussions = true, "Team Discussion");

            // Replies are listed beside their topic, each level adding one Re_ prefix, so the
            // nesting becomes one flat list.
            Assert.Equal(new[] { "Budget", "Kick-off", "Re_ Kick-off", "Re_ Re_ Kick-off" }, items.Select(i => i.Name).OrderBy(n => n));
        }

        [Fact]
        public void TaskListsAndChannelsGiveTasksMilestonesAndNews()
        {
            Item[] tasks = Items(null, "Release Tasks");
            Assert.Equal(new[] { "Beta", "Tag the release", "Write release notes" }, tasks.Select(i => i.Name).OrderBy(n => n));
            // Every task, milestone included, carries the task list's property set, whose id is
            // built from the list's name.
            Assert.All(tasks, t => Assert.Equal("Release Tasks Properties (3400)", t.PropertySet?.Id));
            Assert.Equal(new[] { "Release 2.0 is out" }, Items(null, "News Channel").Select(i => i.Name));
        }

        [Fact]
        public void UnreadableEmailIsSkippedAndTaskLinksOfEveryPageAreKept()
        {
            // StartChanged edits the data before the server starts. It puts an email the exporter
            // cannot read first in Project Mail and adds 25 link children under node 3402.
            using (Server server = ServerFixture.StartChanged("late-mail-many-links.json", data =>
            {
                ((JArray)ServerFixture.Node(data, 3100)["children"]).Insert(0, JObject.Parse(
                    "{ 'id': 3103, 'type': 749, 'name': 'Late.eml', 'email': { 'subject': 'Late', 'sentdate': '2020-01-14T10:00:00Z' } }"));
                // Ids 3410 to 3434 each point at the Contract node through original_id.
                foreach (int id in Enumerable.Range(3410, 25))
                {
                    ((JArray)ServerFixture.Node(data, 3402)["children"]).Add(new JObject { ["id"] = id, ["type"] = 1, ["name"] = "Link " + id, ["original_id"] = 3001 });
                }
            }))
            {
                ContentServerExporter exporter = _server.Connect(server);
                Folder[] folders = exporter.GetSubFolders(exporter.GetRootFolders().Single(r => r.Id == "2000"));

                Item[] mail = exporter.GetFolderItems(folders.Single(f => f.Name == "Project Mail"), new PropertyValuePair[0], false, int.MaxValue);
                Item task = exporter.GetFolderItems(folders.Single(f => f.Name == "Release Tasks"), new PropertyValuePair[0], false, int.MaxValue)
                    .Single(i => i.Name == "Write release notes");

                // The late mail is left out while the two others remain, so one unreadable mail
                // does not stop the listing.
                Assert.Equal(new[] { "Kick-off invitation", "Minutes" }, mail.Select(i => Value(i, "Subject") as string).OrderBy(s => s));
                // The count of 26 is the 25 added links plus the task's own link, so links from
                // every page of the listing are kept.
                Assert.Equal(26, ((string)Value(task, "Content Server Attachments")).Split('\n').Count(l => l.StartsWith("<a href")));
            }
        }

        [Fact]
        public void PhysicalItemsOfTheirContainer()
        {
            Assert.Equal(new[] { "Box 1", "Box 2" }, Items(o => o.ExportPhysicalItems = true, "Archive Boxes").Select(i => i.Name).OrderBy(n => n));
        }

        [Fact]
        public void MetadataFollowsItsOptions()
        {
            // One option set turns on every metadata kind with versions off, so each document is
            // listed once and Single holds.
            Action<CustomOptions> all = o =>
            {
                o.ExportVersions = false; o.ExportCategoriesAndAttributes = true; o.ExportClassifications = true;
                o.ExportRmAttributes = true; o.ExportAuditTrail = true;
            };
            Item contract = Items(all, "Projects").Single(i => i.Name == "Contract.txt");
            Item spec = Items(all, "Projects", "Specs").Single(i => i.Name == "Spec.md");

            Assert.Equal("C-2020-001", Value(contract, "Contract Number"));
            Assert.Equal(new[] { "EMEA", "APAC" }, Texts(Value(contract, "Regions")));
            Assert.Equal(new[] { "Finance", "Legal", "Contracts" }, Texts(Value(contract, "Classifications")));
            Assert.Equal("LEG-01-S", Value(contract, "RM File Number"));
            Assert.Contains("Fetch on", (string)Value(contract, "Audit Trail"));
            // Value returns null both when the property is absent and when its value is null.
            Assert.Null(Value(spec, "RM File Number"));
            // With categories off, the category attribute is not on the item at all.
            Assert.Null(Value(Items(o => o.ExportVersions = false, "Projects").Single(i => i.Name == "Contract.txt"), "Contract Number"));
        }

        [Fact]
        public void ItemIdFileListsOnlyItsItemsUnderTheEnterpriseWorkspace()
        {
            string idFile = Path.GetTempFileName();
            File.WriteAllText(idFile, "3001\n3101\n3800\n");

            // No path is given, so the id file's items are read from the listing of root 2000
            // itself.
            Item[] items = Items(o => { o.ItemIdFilePath = idFile; o.ExportVersions = false; });

            // Sorting the Item Id strings makes the comparison ignore the listing order.
            Assert.Equal(new[] { "3001", "3101", "3800" }, items.Select(i => Value(i, "Item Id").ToString()).OrderBy(n => n));
            // A project in the file is a folder with the folder property set; its type stays.
            Item project = items.OfType<Folder>().Single();
            Assert.Equal(ContentServerPropertiesSets.CustomizedFolderPropertySet.Id, project.PropertySet.Id);
            Assert.Equal(202, Convert.ToInt32(Value(project, "Item Type")));
        }

        [Fact]
        public void DeltaFileListsOnlyItsItemsUnderTheirParents()
        {
            string deltaFile = Path.GetTempFileName();
            // Each line holds an item id and then a parent id. Only the listed items appear, so
            // Projects lists just Contract.txt and Project Mail lists nothing.
            File.WriteAllText(deltaFile, "3009,3000\n3001,3000\n");
            Action<CustomOptions> delta = o => { o.DeltaItemIdFilePath = deltaFile; o.ExportVersions = false; };

            Assert.Equal(new[] { "Contract.txt" }, Items(delta, "Projects").Select(i => i.Name));
            Assert.Empty(Items(delta, "Project Mail"));
        }

        /// <summary>
        /// Tests pass null for configure when no option changes are needed. Single throws if a name
        /// on the path is absent or repeated.
        /// </summary>
        private Item[] Items(Action<CustomOptions> configure, params string[] path)
        {
            ContentServerExporter exporter = _server.Connect(configure);
            Folder folder = exporter.GetRootFolders().Single(r => r.Id == "2000");
            foreach (string name in path)
            {
                folder = exporter.GetSubFolders(folder).Single(f => f.Name == name);
            }

            return exporter.GetFolderItems(folder, new PropertyValuePair[0], false, int.MaxValue);
        }

        /// <summary>
        /// Turns a multi-valued property into its values' strings. It throws if the value is null
        /// or not enumerable.
        /// </summary>
        private static IEnumerable<string> Texts(object values) =>
            ((System.Collections.IEnumerable)values).Cast<object>().Select(v => v.ToString());

        /// <summary>
        /// Matches on the property's display title, not its id, and takes the first match. A title
        /// absent from the item gives null.
        /// </summary>
        private static object Value(Item item, string title) =>
            item.Properties.FirstOrDefault(p => p.Property.Title == title)?.Value;
    }
}
