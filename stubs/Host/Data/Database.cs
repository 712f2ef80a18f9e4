// Host stand-in: a database is an in-memory list of items, filled from item data files at start.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Items;
using Sitecore.Globalization;

namespace Sitecore.Data
{
    public class Database
    {
        internal static readonly Dictionary<string, Database> All = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

        internal readonly List<ItemData> Items = new List<ItemData>();
        internal readonly List<Language> Languages = new List<Language>();

        internal Database(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static Database GetDatabase(string name)
        {
            lock (All)
            {
                // An unknown or null name gives null in this stub, whereas Sitecore's
                // Database.GetDatabase throws for a database that is not configured.
                return name != null && All.TryGetValue(name, out var database) ? database : null;
            }
        }

        public Item GetItem(ID id) => GetItem(id, Context.Language);

        public Item GetItem(string pathOrId) => GetItem(pathOrId, Context.Language);

        public Item GetItem(string pathOrId, Language language)
        {
            if (ID.TryParse(pathOrId, out var id))
            {
                return GetItem(id, language);
            }

            var data = FindByPath(pathOrId);
            return data == null ? null : new Item(data, language, Version.Latest);
        }

        public Item GetItem(ID id, Language language) => GetItem(id, language, Version.Latest);

        public Item GetItem(ID id, Language language, Version version)
        {
            var data = Find(id);
            return data == null ? null : new Item(data, language ?? Context.Language, version ?? Version.Latest);
        }

        internal ItemData Find(ID id)
        {
            lock (Items)
            {
                return Items.FirstOrDefault(i => i.ID == id);
            }
        }

        internal ItemData FindByPath(string path)
        {
            var names = (path ?? string.Empty).Trim('/').Split('/');
            ItemData current = null;
            foreach (var name in names)
            {
                var parent = current;
                current = Children(parent?.ID).FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
                if (current == null)
                {
                    return null;
                }
            }

            return current;
        }

        internal List<ItemData> Children(ID parentId)
        {
            lock (Items)
            {
                return Items.Where(i => i.ParentID == parentId).ToList();
            }
        }

        internal void Add(ItemData data)
        {
            data.Database = this;
            lock (Items)
            {
                Items.RemoveAll(i => i.ID == data.ID);
                Items.Add(data);
            }
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A template: its fields and base templates. Every template inherits the standard template.
    /// </summary>
    internal class Template
    {
        internal static readonly Dictionary<ID, Template> All = new Dictionary<ID, Template>();
        internal static readonly ID StandardTemplateId = new ID("{794A9D7E-2F88-4E3E-B7D5-AACD971E6527}");

        public ID ID { get; set; }
        public string Name { get; set; }
        public List<ID> BaseIds { get; } = new List<ID>();
        public List<TemplateField> Fields { get; } = new List<TemplateField>();

        internal static IEnumerable<TemplateField> AllFields(ID templateId)
        {
            var seen = new HashSet<ID>();
            var queue = new Queue<ID>(new[] { templateId, StandardTemplateId });
            while (queue.Count > 0)
            {
                var id = queue.Dequeue();
                if (id == null || !seen.Add(id) || !All.TryGetValue(id, out var template))
                {
                    continue;
                }

                foreach (var field in template.Fields)
                {
                    yield return field;
                }

                foreach (var baseId in template.BaseIds)
                {
                    queue.Enqueue(baseId);
                }
            }
        }
    }

    internal class TemplateField
    {
        public ID ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
