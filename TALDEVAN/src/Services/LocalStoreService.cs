/*
 * Wraps the Akavache user-account blob cache as one shared store for typed records saved under
 * string keys. The constructor names the cache and registers JSON settings before any read or
 * write. After Shutdown, Start must be called to take the cache again, because _cache still points
 * at the instance that was shut down. Most methods report failures to AsyncErrorHandler and
 * rethrow them. Some reads replace a failed lookup with a new or default object, and some writes
 * and deletes only broadcast the exception through MessagingCenter.
 */
#region

using Akavache;
using TALDEVAN.Models;
using TALDEVAN.Tools;
using Newtonsoft.Json;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

#endregion

namespace TALDEVAN.Services
{
    #region class

    public class LocalStoreService
    {
        #region Feldvariablen

        /// <summary>
        /// Replaced by Start, so every method after a restart reads the cache that Start took, not
        /// the one Shutdown closed.
        /// </summary>
        private IBlobCache _cache;

        #endregion

        #region Eigenschaften

        private static LocalStoreService _instance;

        /// <summary>
        /// Created lazily on first access. The constructor is public, so other instances can exist,
        /// and each one registers the settings again.
        /// </summary>
        public static LocalStoreService Instance =>
            _instance ?? (_instance = new LocalStoreService());

        #endregion

        #region Konstruktoren

        public LocalStoreService()
        {
            // Must be set before UserAccount is read, because the application name decides where
            // the cache is stored.
            BlobCache.ApplicationName = "ESPdb";
            // The instance is captured here, so a later Shutdown leaves this field stale until
            // Start runs.
            _cache = BlobCache.UserAccount;
            // Register serializer settings as global constant
            Locator.CurrentMutable.RegisterConstant(
                new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All },
                typeof(JsonSerializerSettings));
            // Runs after the serializer settings are registered, so that these settings are in
            // place before the cache is used.
            BlobCache.EnsureInitialized();
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Takes the user store again, so the store works after a Shutdown.
        /// </summary>
        public void Start()
        {
            _cache = BlobCache.UserAccount;
        }

        public async Task Shutdown()
        {
            try
            {
                // Shuts down every BlobCache store, not only _cache, so Start is needed before the
                // next read or write.
                await BlobCache.Shutdown();
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                // A bare throw keeps the original stack trace after logging. The same
                // catch-and-rethrow pattern is used throughout.
                throw;
            }
        }

        public async Task Flush()
        {
            try
            {
                await _cache.Flush();
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task CompactDatabase()
        {
            try
            {
                // Pending writes are flushed first, so Vacuum works on everything that has been
                // stored.
                await _cache.Flush();
                await _cache.Vacuum();
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task ClearDatabase()
        {
            try
            {
                // Removes every key in the user cache.
                await _cache.InvalidateAll();
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task<T> GetRecordOrDefault<T>(string sKey)
        {
            try
            {
                // For a missing key, the factory supplies default(T), which is null for reference
                // types and zero-like for value types.
                return await _cache.GetOrCreateObject(sKey, () => default(T));
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task<T> GetRecord<T>(string sKey) where T : new()
        {
            try
            {
                // Any failure, including a missing key, yields a fresh new T() instead of an
                // error. Callers cannot tell "absent" from "empty".
                return await _cache.GetObject<T>(sKey)
                    .Catch(Observable.Return(new T()));
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the record from cache.
        /// If not available or expired, fetches new data and returns it.
        /// </summary>
        public async Task<T> GetOrFetchRecord<T>(string sKey, Func<Task<T>> fetchFunc,
            DateTimeOffset? expires = null) where T : new()
        {
            try
            {
                // When no expiry is given, ExpireDate.CacheStandardExpire is used. Errors from the
                // fetch are also turned into new T().
                return await _cache.GetOrFetchObject(sKey, fetchFunc,
                        expires ?? ExpireDate.CacheStandardExpire)
                    .Catch(Observable.Return(new T()));
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        ///  Gets the record from cache and only fetches new data if the record is not available or expired.
        /// </summary>
        public IObservable<T> GetAndFetchLatest<T>(string sKey,
            Func<Task<T>> fetchFunc, DateTimeOffset? expires = null)
        {
            return _cache.GetAndFetchLatest(sKey, fetchFunc,
                offset =>
                {
                    // A refetch happens when the record's age exceeds the lifetime left until
                    // expiry. For example, with expires one hour ahead, a record cached 90 minutes
                    // ago is fetched again, but one cached 30 minutes ago is not.
                    return DateTimeOffset.Now - offset >
                           (expires ??
                            ExpireDate
                                .CacheStandardExpire) -
                           DateTime
                               .Now;
                });
        }

        public async Task<IEnumerable<T>> GetAllRecords<T>()
        {
            try
            {
                try
                {
                    return await _cache.GetAllObjects<T>();
                }
                catch (Exception ex)
                {
                    // Read errors are broadcast and turned into an empty list, so callers never
                    // see a failure here.
                    MessagingCenter.Send(ex, "ExceptionOccurred");
                    return new List<T>();
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        ///     Inserts new or replaces a cached record.
        /// </summary>
        public async Task PutRecord<T>(string sKey, T data,
            DateTimeOffset?
                expires = null)
        {
            try
            {
                if (!expires.HasValue) expires = ExpireDate.CacheStandardExpire;

                try
                {
                    // The timestamp is set on the object itself before it is serialized, so both
                    // the caller's object and the stored copy carry it.
                    if (data is IBaseModel model) model.ChangeDate = DateTimeOffset.Now;
                    await _cache.InsertObject(sKey, data,
                        expires);
                }
                catch (Exception ex)
                {
                    // A failed insert is only broadcast. The task still completes normally, so
                    // callers cannot detect the failure.
                    MessagingCenter.Send(ex, "ExceptionOccurred");
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task DeleteRecord(string sKey)
        {
            try
            {
                try
                {
                    // Removes the key whether or not it exists, and does not report which case
                    // applied.
                    await _cache.Invalidate(sKey);
                }
                catch (Exception ex)
                {
                    MessagingCenter.Send(ex, "ExceptionOccurred");
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task<bool> DeleteRecordIfExists<T>(string sKey)
        {
            try
            {
                try
                {
                    // A read error or missing key yields default(T). A null result therefore
                    // counts as "not present", and the method returns false without invalidating
                    // anything.
                    if (await _cache.GetObject<T>(sKey).Catch(
                            Observable.Return(default(T))) != null)
                    {
                        await _cache.InvalidateObject<T>(sKey);
                        return true;
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    MessagingCenter.Send(ex, "ExceptionOccurred");
                    return false;
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        #endregion
    }

    #endregion
}
