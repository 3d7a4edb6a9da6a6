// Stand-in for Akavache's object extension methods on IBlobCache (not served here). As in
// Akavache, a missing or expired key fails the observable with KeyNotFoundException.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache.Sqlite3;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
            Store(blobCache).Insert(key, value, absoluteExpiration);

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key) => Store(blobCache).Get<T>(key);

        public static IObservable<IEnumerable<T>> GetAllObjects<T>(this IBlobCache blobCache) => Store(blobCache).GetAll<T>();

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key) => blobCache.Invalidate(key);

        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
            blobCache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ => Fetch(blobCache, key, fetchFunc, absoluteExpiration));

        public static IObservable<T> GetOrCreateObject<T>(this IBlobCache blobCache, string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
            blobCache.GetOrFetchObject(key, () => Task.FromResult(fetchFunc()), absoluteExpiration);

        /// <summary>Gives the cached value (if any), then the fetched one when nothing is cached or
        /// fetchPredicate, given the record's creation time, says so.</summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc,
            Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null) =>
            Store(blobCache).GetCreatedAt(key).SelectMany(createdAt => createdAt == null
                ? Fetch(blobCache, key, fetchFunc, absoluteExpiration)
                : blobCache.GetObject<T>(key).Concat(fetchPredicate?.Invoke(createdAt.Value) == false
                    ? Observable.Empty<T>()
                    : Fetch(blobCache, key, fetchFunc, absoluteExpiration)));

        static IObservable<T> Fetch<T>(IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration) =>
            Observable.FromAsync(fetchFunc).SelectMany(value => blobCache.InsertObject(key, value, absoluteExpiration).Select(_ => value));

        /// <summary>
        /// Unlike Akavache, whose extensions accept any IBlobCache, these need this
        /// SQLitePersistentBlobCache; any other IBlobCache throws InvalidCastException here, at the
        /// call rather than inside the observable.
        /// </summary>
        static SQLitePersistentBlobCache Store(IBlobCache blobCache) => (SQLitePersistentBlobCache)blobCache;
    }
}
