/*
 * Keeps the signed-in user's credentials, profile, client and a few device-local flags, and keeps
 * the OAuth access token current. Subclasses supply the platform storage through the abstract
 * store, retrieve, clear and local-storage methods. Those values are cached in memory and read
 * through GetCredentials, SetCredentials and the lazy properties backed by the Database settings.
 * IsLoggedIn is only derived in Initialize and SetCredentials, so Initialize is expected to run
 * before it is read. RequestValidAuthCredentials refreshes a token close to expiry through the
 * identity provider under a static lock and writes the new token back to the platform store.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.Core.Authentication;
using Client.Core.BusinessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;
using System.Threading;

namespace Client.Core.ServiceAccessLayer
{
    public abstract class CredentialStore
    {
        const string IsLoggedInKey = "IsLoggedIn";
        const string TrueKey = "true";
        const string FalseKey = "false";
        /// <summary>
        /// Memory cache of the platform credentials; null means not yet loaded or signed out, and
        /// GetCredentials then asks the platform again.
        /// </summary>
        Credential currentCredentials;
        EmployeeDef _currentUser;
        ClientDef _client;

        string oldUsername;
        string oldPassword;

        public string OldDeviceId { get; private set; }

        public Action OnLoggedInChanged;
        public Action OnCredentialsChanged;
        public Action OnCurrentUserChanged;
        public bool IsUpgrade;

        public string DefaultLoginPassword => oldPassword;

        /// <summary>
        /// Sets IsLoggedIn from whatever the platform store holds at startup; until this runs the
        /// property keeps its default of false.
        /// </summary>
        public async Task Initialize()
        {
            Credential credentials = await GetCredentials();
            IsLoggedIn = (credentials != null);
        }

        /// <summary>
        /// Loads from the platform only while the cache is null, so a signed-out state costs a
        /// platform read on every call.
        /// </summary>
        public virtual async Task<Credential> GetCredentials()
        {
            if (currentCredentials == null)
            {
                currentCredentials = await RetrieveCredentialsFromPlatform();
            }
            return currentCredentials;
        }

        /// <summary>
        /// Updates the cache, then the platform store, then recomputes IsLoggedIn.
        /// OnCredentialsChanged fires on every call, but OnLoggedInChanged fires only when the
        /// logged-in state actually flips.
        /// </summary>
        public virtual async Task SetCredentials(Credential credentials)
        {
            bool wasLoggedIn = IsLoggedIn;

            currentCredentials = credentials;

            if (credentials == null)
            {
                await ClearCredentialsOnPlatform();
            }
            else
            {
                await StoreCredentialsOnPlatform(currentCredentials);
            }
            // With null credentials the cache is still empty here, so this reads the platform
            // again after clearing it, and IsLoggedIn then reflects what the platform really
            // holds.
            Credential currentcredentials = await GetCredentials();
            IsLoggedIn = (currentcredentials != null);

            OnCredentialsChanged?.Invoke();
            if (IsLoggedIn != wasLoggedIn)
            {
                OnLoggedInChanged?.Invoke();
            }
        }

        public bool IsLoggedIn { get; private set; }

        protected abstract Task StoreCredentialsOnPlatform(Credential credentials);
        protected abstract Task<Credential> RetrieveCredentialsFromPlatform();
        protected abstract Task ClearCredentialsOnPlatform();

        public abstract string GetBasicAuthCredentialUserNameFromPlatform();

        /// <summary>
        /// Static, so a single token refresh runs at a time across every CredentialStore instance.
        /// </summary>
        static SemaphoreSlim refreshAuthLock = new SemaphoreSlim(1, 1);

        private async Task<IdpAccessToken> GetAccessTokenFromCredentials(Credential credentials = null)
        {
            if (credentials == null)
            {
                credentials = await GetCredentials();
            }
            // Null credentials pass a null access token to the parser.
            return IdpTokenParser.ParseToken(credentials?.AuthToken.AccessToken);
        }

        public async Task<Guid?> GetUserIdFromCredentials(Credential credentials = null)
        {
            var token = await GetAccessTokenFromCredentials(credentials);
            // The token's sub claim must parse as a Guid; a missing or malformed claim, or no
            // token at all, gives null.
            if (Guid.TryParse(token?.sub, out var userId))
            {
                return userId;
            }
            return null;
        }

        public async Task<Guid?> GetClientIdFromCredentials(Credential credentials = null)
        {
            var token = await GetAccessTokenFromCredentials(credentials);
            if (Guid.TryParse(token?.draberia_client_id, out var clientId))
            {
                return clientId;
            }
            return null;
        }

        /// <summary>
        /// Lazily loaded from the "currentUser" setting as JSON and cached; if no setting exists
        /// the database is queried again on each read.
        /// </summary>
        public EmployeeDef CurrentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    Services.TryGet<Database>(out var database);
                    var userJson = database?.GetSettingByKey("currentUser");
                    if (userJson != null)
                    {
                        _currentUser = JsonConvert.DeserializeObject<EmployeeDef>(userJson);
                    }
                }
                return _currentUser;
            }
            // Writes the serialized value to the database before updating the cache, then raises
            // OnCurrentUserChanged.
            set
            {
                Services.TryGet<Database>(out var database);
                string userJson = JsonConvert.SerializeObject(value);
                database?.SetSetting("currentUser", userJson);
                _currentUser = value;
                OnCurrentUserChanged?.Invoke();
            }
        }

        public ClientDef Client
        {
            get
            {
                if (_client == null)
                {
                    Services.TryGet<Database>(out var database);
                    var clientJson = database?.GetSettingByKey("client");
                    // An empty setting is treated like a missing one and leaves the client unset.
                    if (!string.IsNullOrEmpty(clientJson))
                    {
                        _client = JsonConvert.DeserializeObject<ClientDef>(clientJson);
                    }
                }
                return _client;
            }
            set
            {
                Services.TryGet<Database>(out var database);
                string userClient = JsonConvert.SerializeObject(value);
                database?.SetSetting("client", userClient);
                _client = value;
            }
        }

        /// <summary>
        /// Prefers oldUsername when it is non-empty and otherwise falls back to local storage. The
        /// setter writes only to local storage.
        /// </summary>
        public string DefaultLoginUsername
        {
            get
            {
                if (string.IsNullOrEmpty(oldUsername))
                {
                    return GetLocalStorageValue("DefaultLoginUsername");
                }
                return oldUsername;
            }
            set
            {
                SetLocalStorageValue("DefaultLoginUsername", value);
            }
        }

        public bool TourComplete
        {
            get
            {
                // Stored as lower-case text, so only the exact string "true" reads as true; a
                // missing key reads as false.
                return GetLocalStorageValue("TourComplete") == TrueKey;

            }
            set
            {
                SetLocalStorageValue("TourComplete", value.ToString().ToLower());
                // Every write, including false, also marks the upgrade screen as shown.
                NavigationManager.MarkUpgradeAsShown();
            }
        }

        public bool InitialLogin
        {
            get
            {
                return GetLocalStorageValue("InitialLogin") == TrueKey;
            }
            set
            {
                SetLocalStorageValue("InitialLogin", value.ToString().ToLower());
            }
        }


        /// <summary>
        /// Fills the {0} placeholder in message with the user name from the registered
        /// CredentialStore service, or with the null-user text when no user is known.
        /// </summary>
        public string AddUserNameToMessage(string message)
        {
            return string.Format(message, Services.Get<CredentialStore>().CurrentUser?.Username ?? JargonManager.LOGIN_NULLUSER);
        }

        public async Task ClearCredentials()
        {
            await SetCredentials(null);
        }

        /// <summary>
        /// Clears credentials first, which may raise the change events, and only then drops the
        /// user. Only the cached group ids are dropped here, so the next read of
        /// CurrentUserGroupIds reloads whatever was last persisted.
        /// </summary>
        public async Task ClearCredentialsAndCurrentUser()
        {
            await SetCredentials(null);
            CurrentUser = null;
            _currentUserGroupIds = null;
        }

        public abstract void SetLocalStorageValue(string key, string value);

        public abstract string GetLocalStorageValue(string key);

        public const string CurrentUserGroupIdsKey = "CurrentUserGroupIds";

        private IList<Guid> _currentUserGroupIds;
        public IList<Guid> CurrentUserGroupIds
        {
            get
            {
                if (_currentUserGroupIds == null)
                {
                    Services.TryGet<Database>(out var database);
                    var groupIdsJson = database?.GetSettingByKey(CurrentUserGroupIdsKey);
                    if (!string.IsNullOrEmpty(groupIdsJson))
                    {
                        _currentUserGroupIds = JsonConvert.DeserializeObject<IList<Guid>>(groupIdsJson);
                    }
                }
                return _currentUserGroupIds;
            }
            set
            {
                // Null is stored and cached as an empty list, so after a set the getter never
                // returns null.
                var groupIdsValue = value ?? new List<Guid>();
                Services.TryGet<Database>(out var database);
                string groupIdsJson = JsonConvert.SerializeObject(groupIdsValue);
                database?.SetSetting(CurrentUserGroupIdsKey, groupIdsJson);
                _currentUserGroupIds = groupIdsValue;
            }
        }

        public void SetCurrentUser(EmployeeDef currentUser)
        {
            CurrentUser = currentUser;
        }

        /// <summary>
        /// Runs only when local storage holds exactly "true" for the nuke flag. File directories
        /// are deleted first, then the flag is reset, then credentials are cleared. If the deletion
        /// throws, the flag stays set and the exception is only logged.
        /// </summary>
        public async Task NukeIfRequired()
        {
            try
            {
                string nukeOnNextAppLaunch = GetLocalStorageValue("NukeOnNextAppLaunch");
                if (!string.IsNullOrEmpty(nukeOnNextAppLaunch) && nukeOnNextAppLaunch == TrueKey)
                {
                    await Services.Get<FileManager>().DeleteFileDirectories();
                    SetLocalStorageValue("NukeOnNextAppLaunch", FalseKey);

                    await ClearCredentials();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Each guard returns early: no sync manager registered, a login request in progress, or
        /// syncing already stopped. Otherwise syncing is force-stopped, and a remote logout follows
        /// only when the current screen allows navigation and there is a login or user data.
        /// </summary>
        private void HandleAuthenticationFailure()
        {
            if (!Services.TryGet<Sync.SyncManager>(out var syncManager)) 
                return;

            if(Services.Get<LoginManager>().IsProcessingRequest)
                return;

            if (syncManager.IsAllSyncingStopped)
                return;

            syncManager.ForceSyncStop();

            if (!Services.Get<NavigationManager>().IsCurrentScreenNavigable)
                return;

            if (Services.Get<LoginManager>().IsLoggedInOrHasUserData)
                Services.Get<LoginManager>().HandleRemoteLogout();
        }

        /// <summary>
        /// Without forceRefresh, a stored token with more than a minute left is returned as is. A
        /// missing token or an empty refresh token gives null. A forced call skips these checks and
        /// always goes to the identity provider.
        /// </summary>
        public async Task<Credential> RequestValidAuthCredentials(bool forceRefresh = false)
        {
            var storedCredential = await RetrieveCredentialsFromPlatform();

            if (forceRefresh == false) {
                if (storedCredential == null)
                    return null;

                if (!storedCredential.AuthToken.TokenWilExpireIn(TimeSpan.FromMinutes(1)))
                    return storedCredential;

                if (string.IsNullOrWhiteSpace(storedCredential.AuthToken.RefreshToken))
                    return null;
            }

            try
            {
                await refreshAuthLock.WaitAsync();
                try
                {
                    // Read again under the lock so that a refresh finished by another caller while
                    // this one waited is reused instead of being repeated.
                    storedCredential = await RetrieveCredentialsFromPlatform();
                    if (forceRefresh == false && (storedCredential == null || !storedCredential.AuthToken.TokenWilExpireIn(TimeSpan.FromMinutes(1))))
                        return storedCredential;

                    var idpResult = IdpHelper.GetIdpConfig();
                    var client = new TokenClient(new Uri(idpResult.Idp.TokenUrl), idpResult.Idp.AuthClientAppId, idpResult.Idp.AuthClientSecret);
                    var response = await client.RequestTokenFromRefreshTokenAsync(storedCredential.AuthToken.RefreshToken);

                    // An HTTP failure throws, and the outer catch turns it into a logged null
                    // without starting the logout path.
                    if (response.IsHttpError)
                        throw new Exception("Http error while fetching new access token: " + response.Error);

                    // A rejected refresh token is treated as a lost session: the failure handler
                    // is queued on a worker thread and the caller gets null.
                    if (response.IsError || string.IsNullOrWhiteSpace(response.AccessToken))
                    {
                        Logger.Log(LogLevel.Error, "Refresh Token is invalid - " + response.Error);

                        Threads.InvokeToWorkerThread(() => HandleAuthenticationFailure());

                        return null;
                    }

                    // The user name carries over from the stored credential, and the new access
                    // and refresh tokens replace the old ones in the platform store. The memory
                    // cache used by GetCredentials is not updated here.
                    var newCredentials = Credential.CreateCredential(storedCredential.Username,
                        new OAuthToken(response.IssuedAt, response.ExpiresIn, response.TokenType, response.AccessToken, response.RefreshToken));
                    await StoreCredentialsOnPlatform(newCredentials);
                    return newCredentials;
                }
                finally
                {
                    refreshAuthLock.Release();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null stored credential on a forced refresh, is logged
                // when connected and becomes null.
                Logger.LogExceptionIfConnected(ex);
                return null;
            }
        }
    }

}
