/*
 * Keeps API results in an in-memory dictionary keyed by string, through a generic CacheManager.
 * ApiCacheManager ignores null or empty keys and replaces existing entries on update. On restore
 * it returns the type's default for missing keys or when the stored object can't be cast, logging
 * the cast error. CacheManager does no checks of its own and passes calls straight to Dictionary,
 * so its Add throws on a duplicate key and GetCachedItem throws on a missing one.
 */
using System;
using System.Collections.Generic;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Caching
{
    public class ApiCacheManager : IApiCacheManager
    {
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Values are stored as object, so value types are boxed here and come back through an
        /// unboxing cast.
        /// </summary>
        private readonly CacheManager<string, object> _cacheManager = new CacheManager<string, object>();

        public ApiCacheManager(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public void AddToCache<TValue>(string key, TValue value)
        {
            if (key.IsNullOrEmpty())
            {
                return;
            }
            // Goes to Dictionary.Add, so adding a key that is already cached throws; UpdateCache
            // is the way to overwrite.
            _cacheManager.AddToCache(key, value);
        }

        public void UpdateCache<TValue>(string key, TValue value)
        {
            if (key.IsNullOrEmpty())
            {
                return;
            }

            // Removing first and then adding gives the same result as overwriting; without the
            // removal, Add would throw for a key already cached.
            if (_cacheManager.ContainsKey(key))
            {
                _cacheManager.RemoveFromCache(key);
            }
            _cacheManager.AddToCache(key, value);
        }

        public TValue RestoreFromCache<TValue>(string key)
        {
            if (key.IsNullOrEmpty())
            {
                // A null or empty key returns default, e.g. null for reference types or 0 for int,
                // which callers can't tell apart from a miss or a stored default.
                return default(TValue);
            }

            if (!_cacheManager.ContainsKey(key))
            {
                return default(TValue);
            }

            try
            {
                // Unboxing needs the exact type: an int stored and restored as long throws
                // InvalidCastException here, which is logged and turned into default.
                return (TValue) _cacheManager.GetCachedItem(key);
            }
            catch (Exception exc)
            {
                _loggerService.Log(exc, LogLevel.Error);
                return default(TValue);
            }
        }

        public void Clear()
        {
            _cacheManager.Clear();
        }
    }
}

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Caching
{
    public class CacheManager<TCacheKey, TCacheItem>
    {
        private readonly Dictionary<TCacheKey, TCacheItem> _cache = new Dictionary<TCacheKey, TCacheItem>();

        /// <summary>
        /// Picks Add for a new key and the indexer overwrite for an existing one, so a duplicate
        /// key does not throw here.
        /// </summary>
        public void AddOrUpdateCache(TCacheKey cacheKey, TCacheItem cachedItem)
        {
            if (!ContainsKey(cacheKey))
            {
                AddToCache(cacheKey, cachedItem);
            }
            else
            {
                UpdateCache(cacheKey, cachedItem);
            }
        }

        public void UpdateCache(TCacheKey cacheKey, TCacheItem cachedItem)
        {
            _cache[cacheKey] = cachedItem;
        }

        public void AddToCache(TCacheKey cacheKey, TCacheItem cachedItem)
        {
            _cache.Add(cacheKey, cachedItem);
        }

        public void RemoveFromCache(TCacheKey cacheKey)
        {
            _cache.Remove(cacheKey);
        }

        public TCacheItem GetCachedItem(TCacheKey cacheKey)
        {
            // Throws KeyNotFoundException when the key is absent, which is why ApiCacheManager
            // checks ContainsKey first.
            return _cache[cacheKey];
        }

        public bool ContainsKey(TCacheKey cacheKey)
        {
            return _cache.ContainsKey(cacheKey);
        }

        public void Clear()
        {
            _cache.Clear();
        }
    }
}
