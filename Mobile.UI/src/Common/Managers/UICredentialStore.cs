/*
 * Persists sign-in data in MAUI Preferences under fixed keys. Storing writes the username and the
 * auth token as JSON. Retrieving rebuilds a Credential from the token, but only when both the
 * username and the token are present. Clearing writes null to all three keys. Every method does
 * its work synchronously and returns an already finished task.
 */
using Client.Core.Authentication;
using Client.Core.ServiceAccessLayer;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Mobile.UI.Common.Managers
{
    public class UICredentialStore : CredentialStore
    {
        const string usernameKey = "username";
        /// <summary>
        /// Only ever cleared in this class; it is never written with a value.
        /// </summary>
        const string passwordKey = "password";
        const string authTokenKey = "authtoken";

        public override string GetLocalStorageValue(string key)
        {
            // Passing null as the default makes a missing key come back as null.
            return Preferences.Get(key, null);
        }

        public override void SetLocalStorageValue(string key, string value)
        {
            Microsoft.Maui.Storage.Preferences.Default.Set(key, value);
        }

        protected override Task StoreCredentialsOnPlatform(Credential credentials)
        {
            if (credentials != null)
            {
                this.SetLocalStorageValue(usernameKey, credentials.Username);
                // The username is always overwritten, but when the token is null the previously
                // stored token stays in place.
                if (credentials.AuthToken != null)
                {
                    var existingTokenJson = JsonConvert.SerializeObject(credentials.AuthToken);
                    this.SetLocalStorageValue(authTokenKey, existingTokenJson);
                }
            }
            return Task.CompletedTask;
        }

        protected override Task<Credential> RetrieveCredentialsFromPlatform()
        {
            var username = GetLocalStorageValue(usernameKey);
            var tokenJson = GetLocalStorageValue(authTokenKey);
            // Returns null when either value is missing or empty. Otherwise the Credential is
            // built from the deserialized token alone, and the stored username is not passed in.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(tokenJson))
            {
                return Task.FromResult<Credential>(null);
            }
            return Task.FromResult(global::Client.Core.ServiceAccessLayer.Credential.CreateCredential(JsonConvert.DeserializeObject<OAuthToken>(tokenJson)));
        }

        protected override Task ClearCredentialsOnPlatform()
        {
            // Writes null to each key, including the password key that StoreCredentialsOnPlatform
            // never sets.
            this.SetLocalStorageValue(usernameKey, null);
            this.SetLocalStorageValue(passwordKey, null);
            this.SetLocalStorageValue(authTokenKey, null);
            return Task.CompletedTask;
        }

        public override string GetBasicAuthCredentialUserNameFromPlatform()
        {
            return GetLocalStorageValue(usernameKey);
        }
    }
}
