/*
 * Signs a user in against a remote endpoint and keeps the user's name, company and id in
 * properties. It also saves the login under one store key so that a later run can restore the
 * session with IsSignedIn or redo the sign-in with RefreshSignIn. Until SignIn or IsSignedIn has
 * run, the properties hold their defaults. SignOut removes only the stored record.
 */
using TALDEVAN.Logic.Helpers;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace TALDEVAN.Logic.Services
{
    public class AuthService : IAuthService
    {
        /// <summary>
        /// The write, read and delete calls all use this one key, so they act on the same saved
        /// entry.
        /// </summary>
        private const string CredsStoreKey = "credentials";

        public string UserName { get; private set; }
        public string Company { get; private set; }
        public int UserId { get; private set; }

        /// <summary>
        /// SignIn returns true on success and throws on failure; it never returns false. Exceptions
        /// from the request or from parsing also reach the caller.
        /// </summary>
        public async Task<bool> SignIn(string company, string login, string password)
        {
            using (var httpClient = new HttpClient())
            {
                var url = ApiHelper.SignInUrl(company, login, password);
                var str = await httpClient.GetStringAsync(url);
                var response = JsonConvert.DeserializeObject<SignInResponse>(str);

                // Because || short-circuits, the status is parsed only when Details is present; a
                // missing Details or a status other than 200 throws with the server's message.
                if (response.Details == null || response.Status != HttpStatusCode.OK)
                {
                    throw new Exception(response.Message);
                }

                UserName = response.Details.UserName;
                Company = company;
                // If UserID is not numeric, int.Parse throws after UserName and Company have
                // already been set, and then nothing is saved.
                UserId = int.Parse(response.Details.UserID);

                var signInCreds = new SignInCredentials
                {
                    Company = company,
                    Login = login,
                    Password = password,
                    UserName = response.Details.UserName,
                    UserId = response.Details.UserID
                };

                // The password is saved together with the login because RefreshSignIn replays the
                // full sign-in from this record.
                await CredentialStore.WriteCredentials(CredsStoreKey, signInCreds);

                return true;
            }
        }

        /// <summary>
        /// This only checks for a stored record and makes no network call. If there is no record,
        /// the properties become null, null and 0, and a UserId that fails TryParse also gives 0.
        /// </summary>
        public async Task<bool> IsSignedIn()
        {
            var signInCreds = await CredentialStore.ReadSavedCredentials<SignInCredentials>(CredsStoreKey);

            UserName = signInCreds?.UserName;
            Company = signInCreds?.Company;
            int.TryParse(signInCreds?.UserId, out var userId);
            UserId = userId;

            return signInCreds != null;
        }

        /// <summary>
        /// This returns false when nothing is stored; otherwise it returns SignIn's result, which
        /// means it can throw just as SignIn does.
        /// </summary>
        public async Task<bool> RefreshSignIn()
        {
            var signInCreds = await CredentialStore.ReadSavedCredentials<SignInCredentials>(CredsStoreKey);

            if (signInCreds == null)
            {
                return false;
            }

            return await SignIn(signInCreds.Company, signInCreds.Login, signInCreds.Password);
        }

        /// <summary>
        /// The in-memory UserName, Company and UserId keep their values until the next IsSignedIn
        /// call.
        /// </summary>
        public void SignOut()
        {
            CredentialStore.DeleteSavedCredentials(CredsStoreKey);
        }

        /// <summary>
        /// The reply envelope with "status", "message" and "data". The status arrives as a string
        /// and is converted on demand.
        /// </summary>
        private class SignInResponse
        {
            [JsonProperty(PropertyName = "status")]
            public string StatusCodeString { private get; set; }

            /// <summary>
            /// The status string is parsed and cast, so "200" becomes HttpStatusCode.OK.
            /// </summary>
            [JsonIgnore]
            public HttpStatusCode Status => (HttpStatusCode) int.Parse(StatusCodeString);

            [JsonProperty(PropertyName = "message")]
            public string Message { get; set; }

            [JsonProperty(PropertyName = "data")]
            public SignInDetails Details { get; set; }
        }

        private class SignInDetails
        {
            public string ReportCode { get; set; }
            public string Available { get; set; }
            public string UserName { get; set; }
            public string UserID { get; set; }
        }
        
        /// <summary>
        /// The record that is stored and read back under CredsStoreKey; UserId stays a string, just
        /// as the server sent it.
        /// </summary>
        private class SignInCredentials
        {
            public string Company { get; set; }
            public string Login { get; set; }
            public string Password { get; set; }
            public string UserName { get; set; }
            public string UserId { get; set; }
        }
    }
}
