/*
 * Keeps the signed-in username and a JSON-serialized OAuth token in the app's default Android
 * shared preferences, and reads them back as a Credential for the base CredentialStore. Store,
 * retrieve and clear all go through the same preferences instance.
 */
using System.Threading.Tasks;
using Client.Core.Authentication;
using Client.Core.ServiceAccessLayer;
using Newtonsoft.Json;
using Android.Preferences;
using Android.Content;
using Android.App;

namespace MiroLor
{
  public class AndroidCredentialStore : CredentialStore
  {
    /// <summary>
    /// Resolved once, from the application context, when the store is constructed.
    /// </summary>
    ISharedPreferences sharedPref = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
    const string usernameKey = "username";
    const string passwordKey = "password";
    const string authTokenKey = "authtoken";

    /// <summary>
    /// A null credential writes nothing. A null AuthToken leaves any previously saved token in
    /// place.
    /// </summary>
    protected override Task StoreCredentialsOnPlatform(Credential credentials)
    {
      if (credentials != null)
      {
        SetLocalStorageValue(usernameKey, credentials.Username);
        if (credentials.AuthToken != null)
        {
          var serializedObject = JsonConvert.SerializeObject(credentials.AuthToken);
          SetLocalStorageValue(authTokenKey, serializedObject);
        }


      }
      return Task.CompletedTask;
    }

    /// <summary>
    /// Returns null unless both entries are non-empty. The credential is rebuilt from the token
    /// alone; the username only serves as a presence check.
    /// </summary>
    protected override Task<Credential> RetrieveCredentialsFromPlatform()
    {
      var userName = sharedPref.GetString(usernameKey, null);
      string authTokenString = sharedPref.GetString(authTokenKey, null);

      if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(authTokenString))
      {
        return Task.FromResult<Credential>(null);
      }

      return Task.FromResult(Credential.CreateCredential(JsonConvert.DeserializeObject<OAuthToken>(authTokenString)));
    }

    protected override Task ClearCredentialsOnPlatform()
    {
      SetLocalStorageValue(usernameKey, null);
      SetLocalStorageValue(passwordKey, null);
      SetLocalStorageValue(authTokenKey, null);
      return Task.CompletedTask;
    }

    public override string GetBasicAuthCredentialUserNameFromPlatform()
    {
      return sharedPref.GetString(usernameKey, null);
    }

    public override void SetLocalStorageValue(string key, string value)
    {
      // Commit writes synchronously, so the value is saved before the caller's completed task is
      // returned.
      sharedPref.Edit().PutString(key, value).Commit();
    }

    public override string GetLocalStorageValue(string key)
    {
      return sharedPref.GetString(key, null);
    }
  }
}
