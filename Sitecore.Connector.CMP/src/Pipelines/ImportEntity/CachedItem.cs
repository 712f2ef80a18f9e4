/*
 * Maps an entity identifier to a content item id in a named in-memory cache, so the item can be
 * found again and two parallel imports of one entity do not each make an item. A run with no item
 * claims the key by storing ID.Null as a placeholder. A later run that finds that placeholder
 * sleeps and polls until the claiming run comes back with its item and stores the real id. Every
 * read and write goes through TryGetSetCache under one static lock.
 */
using System;
using Sitecore.Abstractions;
using Sitecore.Caching;
using Sitecore.Configuration;
using Sitecore.Configuration.KnownSettings;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Data;
using Sitecore.Diagnostics;
using System.Threading;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public class CachedItem : ImportEntityProcessor
    {
        /// <summary>
        /// Static so every instance shares it, which makes the read and the following Add in
        /// TryGetSetCache one atomic step across all threads in the process.
        /// </summary>
        private static readonly object _lock = new object();
        private static CmpSettings _settings;
        private readonly BaseFactory _factory;
        private readonly ICache _cache;
        private readonly SitecoreHelper _sitecoreHelper;

        public CachedItem(
            BaseFactory factory,
            BaseCacheManager cacheManager,
            BaseSettings settings,
            BaseLog logger,
            CmpSettings cmpSettings,
            SitecoreHelper sitecoreHelper)
            : base(logger, cmpSettings)
        {
            _factory = factory;
            _settings = cmpSettings;
            _cache = cacheManager.GetNamedInstance(cmpSettings.ItemIdToEntityIdentifierCacheInstanceName,
                settings.Caching().MediumCacheSize, true);
            _sitecoreHelper = sitecoreHelper;
        }

        public override void Process(ImportEntityPipelineArgs args, BaseLog logger)
        {
            Assert.IsNotNull(args.EntityIdentifier, "Could not get entity identifier.");

            // Save new entry
            if (args.Item != null)
            {
                // Fills a missing or placeholder entry with this item's id; an entry that already
                // holds a real id is left unchanged.
                TryGetSetCache(args.EntityIdentifier, out _, args.Item.ID);
                return;
            }
            if (TryGetSetCache(args.EntityIdentifier, out var itemId, ID.Null))
            {
                Database database;
                // Another import of the same entity is in progress; wait for it to register its item id.
                if (itemId == ID.Null)
                {
                    // Polls at most ThreadRetryNumber times: 5 retries of 200 ms wait about one
                    // second, then go on with whatever id the cache holds. Each poll re-adds the
                    // placeholder, which pushes its expiry forward.
                    for (int i = 0; i < _settings.ThreadRetryNumber; i++)
                    {
                        Thread.Sleep(_settings.ThreadRetryWaitMilliseconds);
                        TryGetSetCache(args.EntityIdentifier, out itemId, ID.Null);
                        if (itemId != ID.Null)
                        {
                            break;
                        }
                    }
                }
                database = _factory.GetDatabase(_settings.DatabaseName);
                args.Item = _sitecoreHelper.GetEntityVersionItem(itemId, args.Language, args.VariantEntityIdentifier, database);
            }
        }

        #region Internals

        /// <summary>
        /// With CacheEntryExpirationTimeInSeconds at 60, an entry written now expires a minute
        /// later, so a placeholder whose run never stores an id stops blocking others after that.
        /// </summary>
        internal virtual DateTime GetAbsoluteExpiration() =>
            DateTime.UtcNow.Add(TimeSpan.FromSeconds(_settings.CacheEntryExpirationTimeInSeconds));

        /// <summary>
        /// Returns false only when the key was absent, storing newID and handing it back. Otherwise
        /// it returns true with the cached id, first replacing a placeholder with newID, so a
        /// caller passing ID.Null gets ID.Null while the claim is open.
        /// </summary>
        internal virtual bool TryGetSetCache(string entityIdentifier, out ID itemId, ID newID)
        {
            lock (_lock)
            {
                var item = _cache.GetValue(entityIdentifier);

                if (item == null)
                {
                    itemId = newID;
                    _cache.Add(entityIdentifier, itemId, GetAbsoluteExpiration());
                    return false;
                }

                if ((ID)item == ID.Null)
                {
                    _cache.Add(entityIdentifier, newID, GetAbsoluteExpiration());
                    item = newID;
                }

                itemId = (ID)item;
                return true;
            }
        }
        #endregion
    }
}
