// Host stand-in: items with language versions and fields, read and written in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Fields;
using Sitecore.Globalization;

namespace Sitecore.Data.Items
{
    /// <summary>
    /// The stored item: field values per language, one dictionary per version.
    /// </summary>
    internal class ItemData
    {
        public ID ID { get; set; }
        public string Name { get; set; }
        public ID ParentID { get; set; }
        public ID TemplateID { get; set; }
        public Database Database { get; set; }
        public Dictionary<string, List<Dictionary<ID, string>>> Versions { get; } =
            new Dictionary<string, List<Dictionary<ID, string>>>(StringComparer.OrdinalIgnoreCase);

        public List<Dictionary<ID, string>> VersionsOf(Language language)
        {
            lock (Versions)
            {
                if (!Versions.TryGetValue(language.Name, out var versions))
                {
                    versions = new List<Dictionary<ID, string>>();
                    Versions[language.Name] = versions;
                }

                return versions;
            }
        }
    }

    public class Item
    {
        private int _version;

        internal Item(ItemData data, Language language, Version version)
        {
            Data = data;
            Language = language;
            var count = data.VersionsOf(language).Count;
            _version = version.Number > 0 && version.Number <= count ? version.Number : count;
        }

        internal ItemData Data { get; }

        public ID ID => Data.ID;

        public string Name => Data.Name;

        public ID ParentID => Data.ParentID;

        public ID TemplateID => Data.TemplateID;

        public Database Database => Data.Database;

        public Language Language { get; }

        public Version Version => new Version(_version);

        public Item Parent => Data.ParentID == null ? null : Database.GetItem(Data.ParentID, Language);

        public IEnumerable<Item> Children => Database.Children(ID).Select(child => new Item(child, Language, Version.Latest)).ToList();

        public FieldCollection Fields => new FieldCollection(this);

        public ItemPath Paths => new ItemPath(this);

        public ItemEditing Editing { get; } = new ItemEditing();

        public ItemVersions Versions => new ItemVersions(this);

        public string this[ID fieldId]
        {
            get => GetValue(fieldId) ?? string.Empty;
            set => SetValue(fieldId, value);
        }

        public string this[string fieldNameOrId]
        {
            get => Fields[fieldNameOrId]?.Value ?? string.Empty;
            set
            {
                var field = Fields[fieldNameOrId];
                if (field == null)
                {
                    throw new InvalidOperationException("The field '" + fieldNameOrId + "' is not in the template of " + Paths.FullPath + ".");
                }

                field.Value = value;
            }
        }

        /// <summary>
        /// Adds a child from a template, with one version in this item's language.
        /// </summary>
        public Item Add(string name, TemplateID templateId)
        {
            var data = new ItemData { ID = ID.NewID, Name = name, ParentID = ID, TemplateID = templateId.ID };
            data.VersionsOf(Language).Add(new Dictionary<ID, string>());
            Database.Add(data);
            return new Item(data, Language, Version.Latest);
        }

        internal string GetValue(ID fieldId)
        {
            var versions = Data.VersionsOf(Language);
            lock (versions)
            {
                return _version > 0 && versions[_version - 1].TryGetValue(fieldId, out var value) ? value : null;
            }
        }

        internal void SetValue(ID fieldId, string value)
        {
            var versions = Data.VersionsOf(Language);
            lock (versions)
            {
                // Writing to a language that has no version creates its first version.
                if (_version == 0)
                {
                    versions.Add(new Dictionary<ID, string>());
                    _version = versions.Count;
                }

                versions[_version - 1][fieldId] = value;
            }
        }

        internal Item AddVersion()
        {
            var versions = Data.VersionsOf(Language);
            lock (versions)
            {
                versions.Add(versions.Count == 0 ? new Dictionary<ID, string>() : new Dictionary<ID, string>(versions.Last()));
                return new Item(Data, Language, new Version(versions.Count));
            }
        }

        public override string ToString() => Paths.FullPath;
    }

    public class ItemPath
    {
        private readonly Item _item;

        internal ItemPath(Item item)
        {
            _item = item;
        }

        public string FullPath
        {
            get
            {
                var names = new List<string>();
                for (var data = _item.Data; data != null; data = data.ParentID == null ? null : _item.Database.Find(data.ParentID))
                {
                    names.Insert(0, data.Name);
                }

                return "/" + string.Join("/", names);
            }
        }

        public string Path => FullPath;
    }

    /// <summary>
    /// Values are written at once, so an edit scope only marks the caller's intent.
    /// </summary>
    public class ItemEditing
    {
        /// <summary>
        /// Sitecore only allows field writes between BeginEdit and EndEdit and saves them on
        /// EndEdit; here both calls do nothing and SetValue writes whether or not an edit is open.
        /// </summary>
        public void BeginEdit()
        {
        }

        public bool EndEdit() => true;
    }

    public class ItemVersions
    {
        private readonly Item _item;

        internal ItemVersions(Item item)
        {
            _item = item;
        }

        public int Count => _item.Data.VersionsOf(_item.Language).Count;

        public Item[] GetVersions() =>
            Enumerable.Range(1, Count).Select(number => new Item(_item.Data, _item.Language, new Version(number))).ToArray();

        /// <summary>
        /// Adds a version that copies the latest one.
        /// </summary>
        public Item AddVersion() => _item.AddVersion();
    }
}
