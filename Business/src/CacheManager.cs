using System;
using System.Collections.Generic;
using System.Threading;

namespace Business
{
    /// <summary>
    /// Process-wide singleton. One lock guards the value dictionary and a separate lock guards the
    /// per-thread reset flags.
    /// </summary>
    internal sealed class CacheManager
    {
        private static readonly CacheManager instance = new CacheManager();
        private static object cacheLock = new object();
        private static object resetingCacheLock = new object();

        private volatile Dictionary<string, object> cache;
        private volatile Dictionary<Thread, bool> resetingCache;

        private CacheManager()
        {
            cache = new Dictionary<string, object>();
            resetingCache = new Dictionary<Thread, bool>();
        }

        /// <summary>
        /// Returns CacheManager Singleton
        /// </summary>
        public static CacheManager Current
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Adds a new item in cache.
        /// </summary>
        /// <param name="key">Key to reference the item.</param>
        /// <param name="value">Item to add in cache.</param>
        public void Add(string key, object value)
        {
            // Null values are ignored. Add throws on a duplicate key, unlike the indexer setter,
            // which overwrites.
            if (value != null)
            {
                lock (cacheLock)
                {
                    cache.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Remove the item referenced by key if exists in Cache.
        /// </summary>
        /// <param name="key">Key to reference the item</param>
        /// <returns>true if item is removed or false otherwise</returns>
        public bool Remove(string key)
        {
            lock (cacheLock)
            {
                return cache.Remove(key);
            }
        }

        /// <summary>
        /// Remove all items in Cache
        /// </summary>
        public void Clear()
        {
            lock (cacheLock)
            {
                cache.Clear();
            }
        }

        /// <summary>
        /// Verify if value exists in cache
        /// </summary>
        /// <param name="key">ckey to reference item</param>
        /// <returns>true if item exists or false otherwise</returns>
        public bool ContainsKey(string key)
        {
            lock (cacheLock)
            {
                return cache.ContainsKey(key);
            }
        }

        /// <summary>
        /// Do a direct access to read value or to write value.
        /// </summary>
        /// <param name="key">Key to reference to the item</param>
        /// <value>on getter: the value associated with the key.
        /// on setter: value to add in cache.</value>
        public object this[string key]
        {
            get
            {
                lock (cacheLock)
                {
                    // Throws KeyNotFoundException for a missing key; GetAs returns null instead.
                    return cache[key];
                }
            }
            set
            {
                if (value != null)
                {
                    lock (cacheLock)
                    {
                        cache[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the item cast to T if exists in Cache.
        /// </summary>
        /// <typeparam name="T">Type to cast the object. Must to be a reference type because is constrained as class </typeparam>
        /// <param name="key">Key to reference the item.</param>
        /// <returns>Item with type T if exists, null otherwise.</returns>
        public T GetAs<T>(string key) where T : class
        {
            lock (cacheLock)
            {
                if (cache.ContainsKey(key))
                {
                    // Also returns null when the stored value is not a T.
                    return cache[key] as T;
                }

                return default(T);
            }
        }

        /// <summary>
        /// Per-thread flag keyed by the Thread object. Entries are never removed, so every thread
        /// that sets it stays in the dictionary.
        /// </summary>
        public bool IsResetingCache
        {
            get
            {
                lock (resetingCacheLock)
                {
                    if (resetingCache.ContainsKey(Thread.CurrentThread))
                    {
                        return resetingCache[Thread.CurrentThread];
                    }

                    return false;
                }
            }
            set
            {
                lock (resetingCacheLock)
                {
                    resetingCache[Thread.CurrentThread] = value;
                }
            }
        }
    }
}
