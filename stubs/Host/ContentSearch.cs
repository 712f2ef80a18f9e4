// Host stand-in: the search index of an item's database, a LINQ-to-objects view of its items
// (the latest version of each language).
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.ContentSearch.SearchTypes;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;

namespace Sitecore.ContentSearch
{
    public class SitecoreIndexableItem
    {
        public SitecoreIndexableItem(Item item)
        {
            Item = item;
        }

        public Item Item { get; }
    }

    public static class ContentSearchManager
    {
        public static ISearchIndex GetIndex(SitecoreIndexableItem indexable) => new DatabaseIndex(indexable.Item.Database);
    }

    public interface ISearchIndex
    {
        IProviderSearchContext CreateSearchContext();
    }

    public interface IProviderSearchContext : IDisposable
    {
        IQueryable<T> GetQueryable<T>() where T : SearchResultItem, new();
    }

    internal class DatabaseIndex : ISearchIndex, IProviderSearchContext
    {
        private readonly Database _database;

        public DatabaseIndex(Database database)
        {
            _database = database;
        }

        public IProviderSearchContext CreateSearchContext() => this;

        /// <summary>
        /// Each call copies the database's items and maps them in memory, so a query sees every
        /// change at once. Sitecore instead queries the configured search index, which reflects
        /// changes only after indexing.
        /// </summary>
        public IQueryable<T> GetQueryable<T>() where T : SearchResultItem, new()
        {
            List<ItemData> items;
            lock (_database.Items)
            {
                items = _database.Items.ToList();
            }

            return items.SelectMany(data => data.Versions.Keys.ToList()
                    .Select(language => new Item(data, Globalization.Language.Parse(language), Data.Version.Latest))
                    .Where(item => item.Versions.Count > 0))
                .Select(item => SearchResultItem.From<T>(item))
                .AsQueryable();
        }

        public void Dispose()
        {
        }
    }
}

namespace Sitecore.ContentSearch.SearchTypes
{
    public class SearchResultItem
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ID ItemId { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// The ids of the item and its ancestors.
        /// </summary>
        public List<ID> Paths { get; } = new List<ID>();

        /// <summary>
        /// The field value by name, "" when absent.
        /// </summary>
        public string this[string fieldName] => _fields.TryGetValue(fieldName, out var value) ? value : string.Empty;

        internal static T From<T>(Item item) where T : SearchResultItem, new()
        {
            var result = new T { ItemId = item.ID, Language = item.Language.Name };
            foreach (var field in Template.AllFields(item.TemplateID))
            {
                result._fields[field.Name] = item[field.ID];
            }

            for (var ancestor = item; ancestor != null; ancestor = ancestor.Parent)
            {
                result.Paths.Add(ancestor.ID);
            }

            return result;
        }
    }
}
