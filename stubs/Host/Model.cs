// Stands in for the host program's model objects (Talnelio.Common.EcmExporter): items, folders, documents and properties
// that an exporter hands back, with only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>Property types; the upper-case spellings are aliases of the same values.</summary>
    public enum PropertyType
    {
        Text = 0, TEXT = Text,
        Boolean = 1, BOOLEAN = Boolean,
        DateTime = 2, DATE = DateTime,
        Number = 3, NUMERIC = Number,
        Dropdown = 4, SELECT = Dropdown,
        Multiselect = 5, CATEGORIES = Multiselect,
        Html = 6, CONTENT = Html,
        Duration = 7,
        CATEGORY = 8,
        USER = 9,
        ASSET = 10,
        IMAGE = 11
    }

    public class Property
    {
        public Property(string id, string title, PropertyType type, params object[] choices)
        {
            Id = id;
            Title = title;
            PropertyType = type;
            Choices = new List<object>(choices ?? new object[0]);
        }

        public Property(string id, string title, PropertyType type, bool isMultiValued) : this(id, title, type)
        {
            IsMultiValued = isMultiValued;
        }

        public string Id { get; }
        public string Title { get; }
        public PropertyType PropertyType { get; }
        public bool IsMultiValued { get; }
        public bool Restricted { get; set; }
        public List<object> Choices { get; }

        public override string ToString() => Title;
    }

    public class PropertyValuePair
    {
        public PropertyValuePair(Property property, object value)
        {
            Property = property;
            Value = value;
        }

        public Property Property { get; }
        public object Value { get; set; }
    }

    public class PropertySet : ICloneable
    {
        private readonly List<Property> _properties = new List<Property>();

        public PropertySet(string id, string name) : this(id, name, false)
        {
        }

        public PropertySet(string id, string name, bool forFolder)
        {
            Id = id;
            Name = name;
            ForFolder = forFolder;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public bool ForFolder { get; }
        public Property DisplayNameProperty { get; set; }

        public IEnumerable<Property> Properties
        {
            get
            {
                lock (_properties)
                {
                    return _properties.ToArray();
                }
            }
        }

        /// <summary>Adds a property once; a property the set already holds is ignored.</summary>
        public void AddProperty(Property property)
        {
            lock (_properties)
            {
                if (!_properties.Contains(property))
                {
                    _properties.Add(property);
                }
            }
        }

        public void AddProperties(IEnumerable<Property> properties)
        {
            foreach (Property property in properties.ToArray())
            {
                AddProperty(property);
            }
        }

        public object Clone()
        {
            var clone = new PropertySet(Id, Name, ForFolder) { Description = Description, DisplayNameProperty = DisplayNameProperty };
            clone.AddProperties(Properties);
            return clone;
        }
    }

    public class Attachment
    {
        public Attachment(string title, string physicalPath, string id)
        {
            Title = title;
            PhysicalPath = physicalPath;
            Id = id;
        }

        public string Title { get; set; }
        public string PhysicalPath { get; set; }
        public string Id { get; set; }
    }

    public abstract class Item
    {
        private readonly List<PropertyValuePair> _properties = new List<PropertyValuePair>();
        private readonly List<Attachment> _attachments = new List<Attachment>();

        protected Item(Folder parent, string name, string url, PropertySet propertySet)
        {
            Parent = parent;
            Name = name;
            Url = url;
            PropertySet = propertySet;
        }

        public string Id { get; set; }
        public string DataId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public Folder Parent { get; set; }
        public PropertySet PropertySet { get; set; }
        public bool InheritSecurity { get; set; } = true;
        public string PhysicalPath { get; set; }

        /// <summary>The item's path: its parent's path and its own name.</summary>
        public string Path => (Parent == null ? string.Empty : Parent.Path) + "/" + Name;

        public IEnumerable<PropertyValuePair> Properties
        {
            get
            {
                lock (_properties)
                {
                    return _properties.ToArray();
                }
            }
        }

        public IEnumerable<Attachment> Attachments
        {
            get
            {
                lock (_attachments)
                {
                    return _attachments.ToArray();
                }
            }
        }

        public object GetPropertyValue(Property property)
        {
            lock (_properties)
            {
                return _properties.FirstOrDefault(p => p.Property == property)?.Value;
            }
        }

        /// <summary>Sets the value of a property, replacing the value it had.</summary>
        public void AddPropertyValue(Property property, object value)
        {
            lock (_properties)
            {
                PropertyValuePair pair = _properties.FirstOrDefault(p => p.Property == property);
                if (pair == null)
                {
                    _properties.Add(new PropertyValuePair(property, value));
                }
                else
                {
                    pair.Value = value;
                }
            }
        }

        public void AddAttachment(string title, string physicalPath, string id)
        {
            lock (_attachments)
            {
                _attachments.Add(new Attachment(title, physicalPath, id));
            }
        }

        public override string ToString() => Path;
    }

    public class Folder : Item
    {
        private readonly List<Folder> _childFolders = new List<Folder>();
        private readonly List<Document> _documents = new List<Document>();
        private readonly HashSet<string> _usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Folder(Folder parent, string name, string url, PropertySet propertySet) : base(parent, name, url, propertySet)
        {
            if (parent != null)
            {
                parent.ChildFolders.Add(this);
                parent.Reserve(name);
            }
        }

        public IList<Folder> ChildFolders => _childFolders;
        /// <summary>The documents created under this folder, kept as the host keeps them.</summary>
        public IList<Document> Documents => _documents;
        public bool HasChildFolders => _childFolders.Count > 0;
        public bool IsSucessFullyExported { get; set; } = true;
        public string ErrorMessage { get; set; }

        /// <summary>
        /// A name not yet used in this folder: the wanted name, else the pattern filled with 1, 2, …; the name returned
        /// counts as used from then on.
        /// </summary>
        public string GetUnusedName(string wantedName, string nameFormatWithCounter, bool caseSensitive)
        {
            lock (_usedNames)
            {
                string name = wantedName;
                for (int i = 1; IsUsed(name, caseSensitive); i++)
                {
                    name = string.Format(nameFormatWithCounter, i);
                }

                _usedNames.Add(name);
                return name;
            }
        }

        /// <summary>A child name not used at all in this folder, whatever its case: "name", else "name (1)", "name (2)" …</summary>
        public string GetNameUnusedAtAll(string name) => GetUnusedName(name, name + " ({0})", false);

        private bool IsUsed(string name, bool caseSensitive) =>
            caseSensitive ? _usedNames.Any(n => n == name) : _usedNames.Contains(name);

        private void Reserve(string name)
        {
            lock (_usedNames)
            {
                _usedNames.Add(name ?? string.Empty);
            }
        }
    }

    public class Document : Item
    {
        public Document(Folder parent, string name, string url, PropertySet propertySet)
            : this(parent, name, url, propertySet, null, "1", string.Empty, false, false)
        {
        }

        public Document(Folder parent, string name, string url, PropertySet propertySet, Document mainDocument,
            string versionLabel, string versionComment, bool isCheckedOut, bool isHidden) : base(parent, name, url, propertySet)
        {
            parent?.Documents.Add(this);
            MainDocument = mainDocument;
            VersionLabel = versionLabel;
            VersionComment = versionComment;
            IsCheckedOut = isCheckedOut;
            IsHidden = isHidden;
        }

        public Document MainDocument { get; }
        public string VersionLabel { get; }
        public string VersionComment { get; }
        public bool IsCheckedOut { get; }
        public bool IsHidden { get; }
        public long Size { get; set; }
        public bool IsCreatedDuringFolderCrawl { get; set; }
    }

    public class DataItem : Item
    {
        public DataItem(Folder parent, string name, string url, PropertySet propertySet, string id, string parentId)
            : base(parent, name, url, propertySet)
        {
            Id = id;
            DataId = id;
            ParentId = parentId;
        }

        public string ParentId { get; }
    }

    /// <summary>A view the host may list; this exporter offers none.</summary>
    public class EcmView
    {
        public string Name { get; set; }
    }

    /// <summary>Thrown to end a whole export when the user stops it.</summary>
    public class StopExportException : Exception
    {
        public StopExportException() : base("Export stopped by user")
        {
        }
    }
}
