/*
 * Stores strings in Xamarin.Essentials SecureStorage under a resource key. The generic overloads
 * store objects as JSON through the same string methods. A read swallows any exception and returns
 * null. A failed write deletes the key and then rethrows.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace TALDEVAN.Logic.Helpers
{
    public static class CredentialStore
    {
        #region Methods

        public static async Task<string> ReadSavedCredentials(string resource)
        {
            try
            {
                return await SecureStorage.GetAsync(resource);
            }
            catch (Exception)
            {
                // Callers cannot tell a storage failure from a missing key, because both give
                // null.
                return null;
            }
        }

        public static void DeleteSavedCredentials(string resource)
        {
            if (string.IsNullOrWhiteSpace(resource)) return;
            SecureStorage.Remove(resource);
        }

        public static async Task WriteCredentials(string resource, string value)
        {
            try
            {
                await SecureStorage.SetAsync(resource, value);
            }
            catch (Exception)
            {
                // The key is removed so that no stale value survives the failed write. The
                // original exception still reaches the caller.
                DeleteSavedCredentials(resource);
                throw;
            }
        }
        public static async Task WriteCredentials<T>(string resource, T creds) {
            var json = JsonConvert.SerializeObject(creds);
            await WriteCredentials(resource, json);
        }
        public static async Task<T> ReadSavedCredentials<T>(string resource) where T : class {
            var json = await ReadSavedCredentials(resource);

            // A null or empty stored string yields null instead of being deserialised.
            if (!string.IsNullOrEmpty(json)) {
                return JsonConvert.DeserializeObject<T>(json);
            }
            return null;
        }

        #endregion
    }
}
