// Stand-in for Akavache.Sqlite3's persistent store (not served here; the name is the one the
// Android head names): no database, one JSON file per record (key, type, times, value) in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Splat;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        readonly string _folder;
        readonly Dictionary<string, Record> _records = new Dictionary<string, Record>();
        bool _disposed;

        class Record
        {
            public string Key { get; set; }

            public string Type { get; set; }

            public DateTimeOffset CreatedAt { get; set; }

            public DateTimeOffset? Expiration { get; set; }

            public string Value { get; set; }
        }

        public SQLitePersistentBlobCache(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(folder, "*.json"))
            {
                var record = JsonConvert.DeserializeObject<Record>(File.ReadAllText(file));
                _records[record.Key] = record;
            }
        }

        // The settings the app registers through Splat (TypeNameHandling.All, so interface-typed
        // properties come back as their concrete types).
        static JsonSerializerSettings Settings => Locator.Current.GetService<JsonSerializerSettings>();

        /// <summary>
        /// Unlike Akavache, where Flush waits for queued writes, this only checks that the store is
        /// open, because Insert has already written its file before it returns.
        /// </summary>
        public IObservable<Unit> Flush() => Run(() => Unit.Default);

        /// <summary>
        /// Akavache's Vacuum also compacts its SQLite database; here there is no database, so only
        /// the expired records and their files are removed.
        /// </summary>
        public IObservable<Unit> Vacuum() => Run(() => Remove(_records.Values.Where(Expired).Select(r => r.Key).ToList()));

        public IObservable<Unit> InvalidateAll() => Run(() => Remove(_records.Keys.ToList()));

        public IObservable<Unit> Invalidate(string key) => Run(() => Remove(new[] { key }));

        public void Dispose()
        {
            lock (_records)
                _disposed = true;
        }

        internal IObservable<T> Get<T>(string key) =>
            Run(() => JsonConvert.DeserializeObject<T>(Find(key)?.Value ?? throw new KeyNotFoundException($"The given key '{key}' was not present in the cache."), Settings));

        internal IObservable<DateTimeOffset?> GetCreatedAt(string key) => Run(() => Find(key)?.CreatedAt);

        internal IObservable<IEnumerable<T>> GetAll<T>() =>
            Run(() => _records.Values.Where(r => r.Type == typeof(T).FullName && !Expired(r))
                .Select(r => JsonConvert.DeserializeObject<T>(r.Value, Settings)).ToList().AsEnumerable());

        internal IObservable<Unit> Insert<T>(string key, T value, DateTimeOffset? expiration) => Run(() =>
        {
            var record = new Record
            {
                Key = key,
                Type = typeof(T).FullName,
                CreatedAt = DateTimeOffset.Now,
                Expiration = expiration,
                Value = JsonConvert.SerializeObject(value, typeof(T), Settings)
            };
            var temp = FileOf(key) + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(record));
            File.Move(temp, FileOf(key), true);
            _records[key] = record;
            return Unit.Default;
        });

        IObservable<T> Run<T>(Func<T> operation)
        {
            try
            {
                lock (_records)
                {
                    if (_disposed)
                        throw new ObjectDisposedException(nameof(SQLitePersistentBlobCache), "The cache was shut down.");
                    return Observable.Return(operation());
                }
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        Record Find(string key)
        {
            if (!_records.TryGetValue(key, out var record))
                return null;
            if (!Expired(record))
                return record;
            Remove(new[] { key });
            return null;
        }

        static bool Expired(Record record) => record.Expiration < DateTimeOffset.Now;

        Unit Remove(IEnumerable<string> keys)
        {
            foreach (var key in keys)
            {
                _records.Remove(key);
                File.Delete(FileOf(key));
            }
            return Unit.Default;
        }

        string FileOf(string key) =>
            Path.Combine(_folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))) + ".json");
    }
}
