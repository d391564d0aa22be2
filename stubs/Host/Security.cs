// Stands in for the host program's security model (Talnelio.Common.EcmExporter): users, groups, roles, permissions and
// access control lists, written out as XML for the global ACL file.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.EcmExporter.Interfaces;

namespace Talnelio.Common.EcmExporter
{
    public abstract class SecurityEntity
    {
        protected SecurityEntity(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }

        public abstract void WriteXml(XmlWriter writer);
    }

    public class User : SecurityEntity
    {
        public User(string id, string loginName, string displayName, string email) : base(id, loginName)
        {
            DisplayName = displayName;
            Email = email;
        }

        public string LoginName => Name;
        public string DisplayName { get; }
        public string Email { get; }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("User");
            writer.WriteAttributeString("Id", Id);
            writer.WriteAttributeString("LoginName", LoginName);
            writer.WriteAttributeString("DisplayName", DisplayName ?? string.Empty);
            writer.WriteAttributeString("Email", Email ?? string.Empty);
            writer.WriteEndElement();
        }
    }

    public class Group : SecurityEntity
    {
        private readonly List<SecurityEntity> _members = new List<SecurityEntity>();

        public Group(string id, string name, string email) : base(id, name)
        {
            Email = email;
        }

        public string Email { get; }

        public IEnumerable<SecurityEntity> Members
        {
            get
            {
                lock (_members)
                {
                    return _members.ToArray();
                }
            }
        }

        public void AddMember(SecurityEntity member)
        {
            lock (_members)
            {
                if (_members.All(m => m.Id != member.Id))
                {
                    _members.Add(member);
                }
            }
        }

        /// <summary>
        /// Whether the entity is a member of this group; with recursive, also a member of a nested group, whose members the
        /// exporter resolves.
        /// </summary>
        public bool ContainsMember(SecurityEntity member, ISecurityExporter exporter, bool recursive = false) =>
            ContainsMember(member, exporter, recursive, new HashSet<string>());

        private bool ContainsMember(SecurityEntity member, ISecurityExporter exporter, bool recursive, HashSet<string> seen)
        {
            if (!seen.Add(Id))
            {
                return false;
            }

            SecurityEntity[] members = Members.ToArray();
            if (members.Any(m => m.Id == member.Id))
            {
                return true;
            }

            return recursive && members.OfType<Group>()
                .Select(g => (exporter?.GetEntityDetails(g.Id) as Group) ?? g)
                .Any(g => g.ContainsMember(member, exporter, true, seen));
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Group");
            writer.WriteAttributeString("Id", Id);
            writer.WriteAttributeString("Name", Name);
            foreach (SecurityEntity member in Members)
            {
                writer.WriteStartElement("Member");
                writer.WriteAttributeString("Id", member.Id);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    public class Permission
    {
        public Permission(string id, string name, string description, int mask)
        {
            Id = id;
            Name = name;
            Description = description;
            Mask = (ulong)mask;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public ulong Mask { get; }
    }

    public class Role
    {
        public Role(string id, string name, string description, Permission[] permissions)
        {
            Id = id;
            Name = name;
            Description = description;
            Permissions = permissions ?? new Permission[0];
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public Permission[] Permissions { get; }

        /// <summary>The role's permissions together.</summary>
        public ulong Mask => Permissions.Aggregate(0UL, (mask, p) => mask | p.Mask);

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Role");
            writer.WriteAttributeString("Id", Id);
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Mask", Mask.ToString());
            writer.WriteEndElement();
        }
    }

    public class AccessControlEntry
    {
        public AccessControlEntry(ulong mask, string entityId, bool isGroup)
        {
            Mask = mask;
            EntityId = entityId;
            IsGroup = isGroup;
        }

        public AccessControlEntry(ulong mask, SecurityEntity entity) : this(mask, entity?.Id, entity is Group)
        {
            Entity = entity;
        }

        public ulong Mask { get; }
        public string EntityId { get; }
        public bool IsGroup { get; }
        public SecurityEntity Entity { get; }
    }

    public class AccessControlList
    {
        private readonly List<AccessControlEntry> _entries = new List<AccessControlEntry>();

        public IEnumerable<AccessControlEntry> Entries => _entries.ToArray();

        public void AddEntry(AccessControlEntry entry) => _entries.Add(entry);
    }
}
