/*
 * Generic key-value cache contract: add, restore by key, update an existing entry, or clear
 * everything.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Caching
{
    public interface IApiCacheManager
    {
        void AddToCache<TValue>(string key, TValue value);
        
        TValue RestoreFromCache<TValue>(string key);
        
        void Clear();
        
        void UpdateCache<TValue>(string key, TValue value);
    }
}
