// Host stand-in: named in-memory caches with absolute expiry, and the in-memory ID table.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Abstractions;
using Sitecore.Caching;
using Sitecore.Data;

namespace Sitecore.Caching
{
    public interface ICache
    {
        object GetValue(string key);

        void Add(string key, object value, DateTime absoluteExpiration);
    }

    internal class MemoryCache : ICache
    {
        private readonly Dictionary<string, Tuple<object, DateTime>> _entries = new Dictionary<string, Tuple<object, DateTime>>();

        public object GetValue(string key)
        {
            lock (_entries)
            {
                if (_entries.TryGetValue(key, out var entry) && entry.Item2 > DateTime.UtcNow)
                {
                    return entry.Item1;
                }

                _entries.Remove(key);
                return null;
            }
        }

        public void Add(string key, object value, DateTime absoluteExpiration)
        {
            lock (_entries)
            {
                _entries[key] = Tuple.Create(value, absoluteExpiration.Kind == DateTimeKind.Local ? absoluteExpiration.ToUniversalTime() : absoluteExpiration);
            }
        }
    }

    public class DefaultCacheManager : BaseCacheManager
    {
        private readonly Dictionary<string, ICache> _caches = new Dictionary<string, ICache>();

        /// <summary>
        /// The maxSize argument is ignored, so these caches never evict for size and drop entries
        /// only once they expire, whereas Sitecore's named caches are capped at their maximum size
        /// and scavenge entries when it is reached.
        /// </summary>
        public override ICache GetNamedInstance(string name, long maxSize, bool create)
        {
            lock (_caches)
            {
                if (!_caches.TryGetValue(name, out var cache) && create)
                {
                    cache = new MemoryCache();
                    _caches[name] = cache;
                }

                return cache;
            }
        }
    }
}

namespace Sitecore.Abstractions
{
    public abstract class BaseCacheManager
    {
        public abstract ICache GetNamedInstance(string name, long maxSize, bool create);
    }
}

namespace Sitecore.Data.IDTables
{
    public class IDTableEntry
    {
        public IDTableEntry(string prefix, string key, ID id, ID parentID, string customData, TimeSpan slidingExpiration)
        {
            Prefix = prefix;
            Key = key;
            ID = id;
            ParentID = parentID;
            CustomData = customData;
            SlidingExpiration = slidingExpiration;
        }

        public string Prefix { get; }

        public string Key { get; }

        public ID ID { get; }

        public ID ParentID { get; }

        public string CustomData { get; }

        public TimeSpan SlidingExpiration { get; }
    }

    public abstract class IDTableProvider
    {
        public abstract void Add(IDTableEntry entry);

        public abstract IDTableEntry GetID(string prefix, string key);

        public abstract IDTableEntry[] GetKeys(string prefix);

        public abstract void Remove(string prefix, string key);
    }

    /// <summary>
    /// The host's ID table, kept in memory: one entry per prefix and key.
    /// </summary>
    public class InMemoryIDTableProvider : IDTableProvider
    {
        /// <summary>
        /// Entries live only in process memory and are gone after a restart, whereas Sitecore's
        /// default ID table provider keeps them in a database table.
        /// </summary>
        private readonly List<IDTableEntry> _entries = new List<IDTableEntry>();

        public override void Add(IDTableEntry entry)
        {
            lock (_entries)
            {
                _entries.RemoveAll(e => e.Prefix == entry.Prefix && e.Key == entry.Key);
                _entries.Add(entry);
            }
        }

        public override IDTableEntry GetID(string prefix, string key)
        {
            lock (_entries)
            {
                return _entries.FirstOrDefault(e => e.Prefix == prefix && e.Key == key);
            }
        }

        public override IDTableEntry[] GetKeys(string prefix)
        {
            lock (_entries)
            {
                return _entries.Where(e => e.Prefix == prefix).ToArray();
            }
        }

        public override void Remove(string prefix, string key)
        {
            lock (_entries)
            {
                _entries.RemoveAll(e => e.Prefix == prefix && e.Key == key);
            }
        }
    }
}
