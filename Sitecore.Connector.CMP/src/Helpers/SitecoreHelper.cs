using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.SearchTypes;
using Sitecore.ContentTagging.Core.Factories;
using Sitecore.ContentTagging.Core.Models;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.IDTables;
using Sitecore.Data.Items;
using Sitecore.DependencyInjection;
using Sitecore.Diagnostics;
using Sitecore.SecurityModel;

namespace Sitecore.Connector.CMP.Helpers
{
    /// <summary>
    /// Wraps tagging, ID table access, bucket search and variant versioning for imported items. It
    /// is registered as a singleton.
    /// </summary>
    public class SitecoreHelper
    {
        private static CmpSettings _settings;
        private static IDTableProvider _idTableProvider;
        private readonly IContentTaggingProviderFactory _contentTaggingProviderFactory;

        public SitecoreHelper(CmpSettings settings, IDTableProvider idTableProvider)
        {
            _settings = settings;
            _idTableProvider = idTableProvider;
            // The tagging factory comes from the service locator, not the constructor, so it is
            // looked up once for each instance.
            _contentTaggingProviderFactory = ServiceLocator.ServiceProvider.GetService(typeof(IContentTaggingProviderFactory)) as IContentTaggingProviderFactory;
        }

        /// <summary>
        /// Creates a new enumerable Tag.
        /// </summary>
        /// <returns>The created <see cref="List{Tag}">Tag</see>.</returns>
        public virtual IEnumerable<Tag> CreateTags(List<string> tagNames, string customTaxonomyProvider = null)
        {
            // Tagging providers work through Context.Database, so a database is set before any
            // provider is created.
            VerifyDatabase();

            //Get the list of tagdata to insert into new tag list
            var tagDataList = new List<TagData>();

            // Each tag name becomes one TagData, in order. An empty name list gives the provider
            // an empty list.
            foreach (var item in tagNames)
            {
                tagDataList.Add(new TagData { TagName = item });
            }

            // A null or empty custom provider name falls back to the configured default.
            var taxonomyProviderName = !string.IsNullOrEmpty(customTaxonomyProvider) ? customTaxonomyProvider : _settings.DefaultTaxonomyProviderName;
            var taxonomyProvider = _contentTaggingProviderFactory.CreateTaxonomyProvider(taxonomyProviderName);

            // A provider name that cannot be resolved stops the call here, and the message
            // includes that name.
            Assert.IsNotNull(taxonomyProvider, "Configuration of the taxonomy provider name '" + taxonomyProviderName + "' is incorrect.");
            if (taxonomyProvider == null)
            {
                return null;
            }
            return taxonomyProvider.CreateTags(tagDataList);
        }

        /// <summary>
        /// Tags the passed item with the given tags.
        /// </summary>
        /// <param name="item">The item to tag.</param>
        /// <param name="tags">The tags to be tagged.</param>
        public virtual void TagContent(Item item, IEnumerable<Tag> tags)
        {
            VerifyDatabase();

            // The tagger is always the configured default. Unlike CreateTags, it has no per-call
            // override.
            var tagger = _contentTaggingProviderFactory.CreateTagger<Item>(_settings.DefaultTaggerName);
            tagger.TagContent(item, tags);
        }

        /// <summary>
        /// Removes the tags from the content item that are not among the passed tags.
        /// </summary>
        /// <param name="contentItem">Content item.</param>
        /// <param name="tags">The tags to be kept.</param>
        public virtual void RemoveUnnecessaryTagFromContent(Item contentItem, IEnumerable<Tag> tags)
        {
            // Items whose template has no __Semantics field have nothing to prune and are not put
            // into edit mode.
            if (contentItem?.Fields?["__Semantics"] == null)
            {
                return;
            }

            var field = (MultilistField)contentItem?.Fields["__Semantics"];

            if (field != null)
            {
                // Changes to a Sitecore item are saved only between BeginEdit and EndEdit.
                contentItem.Editing.BeginEdit();
                var counter = 0;
                // A target ID is kept when any passed tag has the same ID, and removed otherwise.
                // For example, targets A, B and C with tags A and C leave A and C.
                foreach (var result in field.TargetIDs)
                {
                    foreach (var tag in tags)
                    {
                        // Tag IDs are parsed on every comparison. A tag ID that is not a valid
                        // Sitecore ID makes ID.Parse throw.
                        if (result == ID.Parse(tag.ID))
                        {
                            counter++;
                            break;
                        }
                    }
                    if (counter == 0)
                    {
                        field.Remove(result.ToString());
                    }
                    else
                    {
                        counter = 0;
                    }
                }
                contentItem.Editing.EndEdit();
            }
        }

        /// <summary>
        /// Verifies the database based on the configured settings.
        /// </summary>
        public virtual void VerifyDatabase()
        {
            // An existing context database is kept. The configured database is used only when none
            // is set.
            if (Context.Database != null)
            {
                return;
            }
            Context.Database = Database.GetDatabase(_settings.DatabaseName);
        }

        /// <summary>
        /// Adds the entry to ID Table.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="key">The key.</param>
        /// <param name="itemID">The item Identifier.</param>
        /// <param name="parentID">The parent Identifier.</param>
        /// <param name="customData">The custom Data.</param>
        /// <param name="slidingExpiration">The sliding Expiration.</param>
        public virtual void AddEntryToIDTable(string prefix, string key, ID itemID, ID parentID, string customData = null, TimeSpan slidingExpiration = default(TimeSpan))
        {
            // Null custom data is stored as an empty string. The default expiration is
            // TimeSpan.Zero.
            var entry = new IDTableEntry(prefix, key, itemID, parentID, customData ?? string.Empty, slidingExpiration);
            _idTableProvider.Add(entry);
        }

        /// <summary>
        /// Gets the entry from id table.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="key">The key.</param>
        /// <returns>The Entry.</returns>
        public virtual IDTableEntry GetEntryFromIDTable(string prefix, string key)
        {
            var entry = _idTableProvider.GetID(prefix, key);
            return entry;
        }

        /// <summary>
        /// Removes the entry from id table.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="key">The key.</param>
        public virtual void RemoveEntryFromIDTable(string prefix, string key)
        {
            _idTableProvider.Remove(prefix, key);
        }

        /// <summary>
        /// Gets the entries from id table by prefix.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <returns>The Entry.</returns>
        public virtual IDTableEntry[] GetEntriesFromIDTableByPrefix(string prefix)
        {
            var entry = _idTableProvider.GetKeys(prefix);
            return entry;
        }

        /// <summary>
        /// Searching for item under item bucket using the field name and field value.
        /// </summary>
        /// <param name="fieldName">Field name.</param>
        /// <param name="fieldValue">Field value.</param>
        /// <param name="itemBucket">Item Bucket.</param>
        /// <param name="itemId">Item Id in case item was found</param>
        /// <returns>Returns true if item is found.</returns>
        public virtual bool SearchItemUnderItemBucket(string fieldName, string fieldValue, Item itemBucket, out ID itemId)
        {
            // A null field value fails here, and the message names the field.
            Assert.IsNotNull(fieldValue, $"Could not get the {fieldName}.");
            // The index used is the one responsible for the bucket item.
            using (var context = ContentSearchManager.GetIndex(new SitecoreIndexableItem(itemBucket)).CreateSearchContext())
            {
                // A match needs ordinal, case-sensitive equality on the indexed field, and the
                // bucket ID must be in the item's path. Only descendants of this bucket count, and
                // the first hit wins when several share the value.
                var searchResult = context.GetQueryable<SearchResultItem>().FirstOrDefault(searchResultItem =>
                    searchResultItem[fieldName].Equals(string.Format("{0}", fieldValue), StringComparison.Ordinal)
                    && searchResultItem.Paths.Contains(itemBucket.ID));
                if (searchResult == null)
                {
                    // On a miss the out value is ID.Null, so callers check the return value, not
                    // the ID.
                    itemId = ID.Null;
                    return false;
                }

                itemId = searchResult.ItemId;
                return true;
            }
        }

        /// <summary>
        /// Get existing item from version Url.
        /// </summary>
        /// <param name="itemId">Item Id.</param>
        /// <param name="lang">Language.</param>
        /// <param name="variantIdentifier">Variant Identifier.</param>
        /// <param name="database">Sitecore Database.</param>
        /// <returns>The item in db.</returns>
        public virtual Item GetEntityVersionItem(ID itemId, Sitecore.Globalization.Language lang, string variantIdentifier, Database database)
        {
            Assert.IsNotNull(database, "Could not get the master database.");
            var existingItem = database.GetItem(itemId, lang);
            var addVersion = false;

            // Existing versions are searched only when a variant identifier is given and the item
            // already holds one. Otherwise the item is reused and stamped with the identifier.
            if (variantIdentifier != null && existingItem.Fields[Constants.VariantEntityIdentifierFieldId].HasValue)
            {
                foreach (var version in existingItem.Versions.GetVersions())
                {
                    // Identifiers are compared ordinally, so they are case-sensitive.
                    if (!string.IsNullOrEmpty(version[Constants.VariantEntityIdentifierFieldId]) && version[Constants.VariantEntityIdentifierFieldId].Equals(variantIdentifier, StringComparison.Ordinal))
                    {
                        return version;
                    }
                }
                // No version carries this variant yet, so a new version is added for it.
                if (existingItem.Versions.Count > 0)
                {
                    addVersion = true;
                    return GetVersionItem(existingItem, addVersion, variantIdentifier);
                }
            }

            return GetVersionItem(existingItem, addVersion, variantIdentifier);
        }

        /// <summary>
        /// Optionally adds a version, then writes the variant identifier onto the resulting item. A
        /// null or empty identifier leaves the item unedited.
        /// </summary>
        public virtual Item GetVersionItem(Item item, bool addVersion, string variantIdentifier)
        {
            // Security is disabled so the import can add versions and edit fields whatever the
            // current user's rights.
            using (new SecurityDisabler())
            {
                if (addVersion)
                {
                    item = item.Versions.AddVersion();
                }

                if (!string.IsNullOrEmpty(variantIdentifier))
                {
                    item.Editing.BeginEdit();
                    item[Constants.VariantEntityIdentifierFieldId] = variantIdentifier;
                    item.Editing.EndEdit();
                }
            }

            return item;
        }
    }
}
