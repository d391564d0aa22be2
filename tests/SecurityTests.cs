/*
 * Checks how the exporter builds security data: folder ACLs read from the server or from CSV
 * files, group membership with nested and unsupported members, and the global ACL XML file. Each
 * test turns on ExportSecuritySettings when it connects. Masks expected from the server come from
 * GetRoles rather than literals, so role masks and ACL entries must agree. Entries flattens an ACL
 * into "id kind mask" strings, so whole lists can be compared in order.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ContentServerStub;
using Talnelio.Common.EcmContentServerExporter;
using Talnelio.Common.EcmExporter;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class SecurityTests
    {
        private readonly ServerFixture _server;

        public SecurityTests(ServerFixture server)
        {
            _server = server;
        }

        private static Folder Enterprise(ContentServerExporter exporter) => exporter.GetRootFolders().Single(r => r.Id == "2000");

        /// <summary>
        /// Single fails the test if the role id is absent or repeated.
        /// </summary>
        private static ulong RoleMask(ContentServerExporter exporter, string roleId) => exporter.GetRoles().Single(r => r.Id == roleId).Mask;

        private static string[] Entries(AccessControlList acl) =>
            acl.Entries.Select(e => $"{e.EntityId} {(e.IsGroup ? "group" : "user")} {e.Mask}").ToArray();

        [Fact]
        public void FolderAclFromServerMapsPermissionNamesToRoles()
        {
            ContentServerExporter exporter = _server.Connect(o => { o.ExportSecuritySettings = true; });

            // Expected: user 1000 with the administrator mask, then groups 1100 and 1101 with the
            // contributor and reader masks, in that order.
            AccessControlList acl = exporter.GetFolderACL(Enterprise(exporter));

            // The entry without a right id (public access) is skipped.
            Assert.Equal(new[]
            {
                $"1000 user {RoleMask(exporter, "administrator")}",
                $"1100 group {RoleMask(exporter, "contributor")}",
                $"1101 group {RoleMask(exporter, "reader")}"
            }, Entries(acl));
        }

        [Fact]
        public void FolderAclAndEntitiesFromCsvFiles()
        {
            // A random temp folder keeps the CSV files of separate runs apart.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string aclFile = Path.Combine(folder, "acl.csv"), userFile = Path.Combine(folder, "users.csv");
            // Of these rows only the two for data id 2000 with a right id are expected back, with
            // their masks as written. The 3000 row belongs to another node and the row with an
            // empty RightId is dropped.
            File.WriteAllLines(aclFile, new[] { "DataId,RightId,Permissions", "2000,1100,36995", "2000,1001,130", "3000,1000,128", "2000,,36995" });
            // Group 1999 is unknown to the server.
            File.WriteAllLines(userFile, new[]
            {
                "ParentId,Id,ChildId,ChildName,Type,Email,FirstName,LastName",
                "0,1100,1001,jdoe,0,jdoe@example.com,John,Doe",
                "0,1999,1002,asmith,0,asmith@example.com,Alice,Smith"
            });
            ContentServerExporter exporter = _server.Connect(o =>
            {
                o.ExportSecuritySettings = true;
                o.ExportSecuritiesUsingCsv = true;
                o.AclFilePath = aclFile;
                o.UserFilePath = userFile;
            });

            AccessControlList acl = exporter.GetFolderACL(Enterprise(exporter));
            SecurityEntity[] entities = exporter.GetAllSecurityEntities().ToArray();

            // 1100 comes back as a group and 1001 as a user, matching the user file, where 1001 is
            // the child of 1100.
            Assert.Equal(new[] { "1100 group 36995", "1001 user 130" }, Entries(acl));
            // The row under the unknown group 1999 must not yield a null entity. Its user 1002
            // still appears, with first and last name joined into the display name.
            Assert.DoesNotContain(null, entities);
            Assert.Equal(new[] { "1001" }, entities.OfType<Group>().Single(g => g.Id == "1100").Members.Select(m => m.Id));
            Assert.Contains(entities, e => e is User user && user.Id == "1002" && user.DisplayName == "Alice Smith");
        }

        [Fact]
        public void EntityDetailsResolveGroupsWithNestedGroupsAndFixedIds()
        {
            ContentServerExporter exporter = _server.Connect(o => { o.ExportSecuritySettings = true; });

            // Group 1100 holds user 1001 and the nested group 1101. The nested group is resolved
            // to its own members, 1002 and 1003.
            var engineering = (Group)exporter.GetEntityDetails("1100");
            var qa = (Group)engineering.Members.Single(m => m.Id == "1101");

            Assert.Equal(new[] { "1001", "1101" }, engineering.Members.Select(m => m.Id));
            Assert.Equal(new[] { "1002", "1003" }, qa.Members.Select(m => m.Id));
            // Each of the negative ids must resolve to an entity that carries the same id.
            Assert.Equal(new[] { "-1", "-2", "-3" }, new[] { "-1", "-2", "-3" }.Select(id => exporter.GetEntityDetails(id).Id));
        }

        [Fact]
        public void GroupKeepsItsMembersAfterAnUnsupportedMember()
        {
            // A second server on its own data file, disposed when the block ends. This Connect
            // overload targets it instead of the shared server.
            using (Server server = ServerFixture.Start("security-members.json"))
            {
                ContentServerExporter exporter = _server.Connect(server, o => o.ExportSecuritySettings = true);

                // Member 1300 is a system/public-access entity that is not supported, so it is left out.
                Assert.Equal(new[] { "1001" }, ((Group)exporter.GetEntityDetails("1200")).Members.Select(m => m.Id));
                // The unsupported member 1150 and the external group 1180 do not end the listing.
                Group[] groups = exporter.GetAllSecurityEntities().OfType<Group>().ToArray();
                // Exactly groups 1180 and 1200 are listed, in that order. groups[1] depends on
                // this order to pick 1200.
                Assert.Equal(new[] { "1180", "1200" }, groups.Select(g => g.Id));
                Assert.Equal(new[] { "1001" }, groups[1].Members.Select(m => m.Id));
            }
        }

        [Fact]
        public void GlobalAclFileListsRolesAndEntities()
        {
            ContentServerExporter exporter = _server.Connect(o => { o.ExportSecuritySettings = true; });
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");

            exporter.ExportGlobalAcl(file);

            var xml = new XmlDocument();
            xml.Load(file);
            // Role ids and masks in the file must match GetRoles one to one and in the same order.
            Assert.Equal(exporter.GetRoles().Select(r => r.Id + " " + r.Mask),
                xml.SelectNodes("/exportData/roles/Role").Cast<XmlElement>().Select(r => r.GetAttribute("Id") + " " + r.GetAttribute("Mask")));
            // The deleted user 1003 is left out.
            Assert.Equal(new[] { "1000", "1001", "1002" },
                xml.SelectNodes("/exportData/entities/User").Cast<XmlElement>().Select(u => u.GetAttribute("Id")));
            // The Member elements of group 1100 list both the user 1001 and the nested group 1101.
            Assert.Equal(new[] { "1001", "1101" },
                xml.SelectNodes("/exportData/entities/Group[@Id='1100']/Member").Cast<XmlElement>().Select(m => m.GetAttribute("Id")));
        }
    }
}
