using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Client.Core.Authentication;
using Client.Core.BusinessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.SSO;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ServiceAccessLayer.WebServices;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;

namespace Client.Core.ServiceAccessLayer
{
    /// <summary>
    /// Runs sign-in through the identity provider's browser page, the login sync that follows it,
    /// and every kind of logout. A logout saves the user's unsynced data first; when that fails the
    /// data is kept and the unsaved-data warning lets the user log in again or give it up.
    /// </summary>
    public class LoginManager
    {
        const string DeviceKey = "device";
        static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        readonly ServiceManager serviceManager;
        AuthorizeRequest pendingRequest;
        IdpConfig pendingIdp;
        Browser browser;
        bool isRelogin;
        DeviceDef _device;

        public LoginManager(ServiceManager serviceManager)
        {
            this.serviceManager = serviceManager;
        }

        /// <summary>
        /// True from the login sync's start to its end; the inactivity timer ignores that time.
        /// </summary>
        public static bool IsLoginSyncing { get; private set; }

        /// <summary>
        /// True while a sign-in or account creation is being handled, so an authentication failure
        /// seen meanwhile does not log the user out.
        /// </summary>
        public bool IsProcessingRequest { get; private set; }

        /// <summary>
        /// The device record the server returned with the login sync. It is kept in the database so
        /// later syncs can name the device after a restart.
        /// </summary>
        public DeviceDef Device
        {
            get
            {
                if (_device == null)
                {
                    Services.TryGet<Database>(out var database);
                    var deviceJson = database?.GetSettingByKey(DeviceKey);
                    if (!string.IsNullOrEmpty(deviceJson))
                    {
                        _device = JsonConvert.DeserializeObject<DeviceDef>(deviceJson);
                    }
                }
                return _device;
            }
            set
            {
                Services.TryGet<Database>(out var database);
                database?.SetSetting(DeviceKey, JsonConvert.SerializeObject(value));
                _device = value;
            }
        }

        /// <summary>
        /// Local edits that have not reached the server yet.
        /// </summary>
        public bool HasUserData => Services.TryGet<Database>(out var database) && database.UnsynchedDataExists();

        public bool IsLoggedInOrHasUserData => Services.Get<CredentialStore>().IsLoggedIn || HasUserData;

        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
        }

        #region Login

        /// <summary>
        /// Opens the identity provider's sign-in page; true opens it on the sign-up form. The
        /// answer comes back through AppLaunchUrlProcessor to HandleIdpResponse.
        /// </summary>
        public void LoginFromButton(bool defaultToSignup)
        {
            isRelogin = false;
            Threads.InvokeToWorkerThread(() => { StartLogin(defaultToSignup); });
        }

        /// <summary>
        /// Signs the same user in again from a relogin alert; the local data is kept.
        /// </summary>
        public bool Relogin()
        {
            isRelogin = true;
            if (Services.TryGet(out Mobile.Common.ISyncService syncService))
            {
                syncService.SetReloggingIn(true);
            }
            Threads.InvokeToWorkerThread(() => { StartLogin(false); });
            return true;
        }

        private bool StartLogin(bool defaultToSignup)
        {
            if (IsProcessingRequest)
            {
                return false;
            }

            try
            {
                if (!Services.Get<ConnectionManagerBase>().HasConnection())
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.LOGIN_FAILEDTITLE, JargonManager.SIGNUP_NOINTERNETCONNECTION, JargonManager.BUTTON_OK, null);
                    return false;
                }

                // A saved SSO launch address names the client's own identity provider.
                var ssoManager = Services.Get<SSOManager>();
                var idpResult = IdpHelper.GetIdpConfig(ssoManager.IsSSO ? ssoManager.SSOUrl : null);
                if (!idpResult.Success)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.LOGIN_FAILEDTITLE, idpResult.ErrorMessage, idpResult.ErrorDetails, null);
                    return false;
                }

                pendingIdp = idpResult.Idp;
                pendingRequest = IdpHelper.GenerateAuthorizeRequest(pendingIdp, defaultToSignup);
                browser = EncapsulatedFactory<Browser>.CreateInstance(null);
                var url = pendingRequest.AuthServiceLoginUrl;
                Threads.InvokeToUIThread(() => browser.LaunchUrl(url));
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("LoginManager.StartLogin", ex);
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.LOGIN_FAILEDTITLE, JargonManager.LOGIN_SSOLAUNCHERROR, ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Exchanges the code of the identity provider's answer for tokens and runs the login sync.
        /// </summary>
        internal async Task HandleIdpResponse(string url)
        {
            if (IsProcessingRequest)
            {
                return;
            }
            IsProcessingRequest = true;
            try
            {
                Threads.InvokeToUIThread(() => browser?.Close());

                var idpResponse = IdpHelper.ParseIdpResponseUrl(url);
                if (!idpResponse.Success || string.IsNullOrWhiteSpace(idpResponse.Code) || pendingRequest == null)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.LOGIN_FAILEDTITLE, JargonManager.LOGIN_SSOLOGINERROR, "No authorization code in " + url, null);
                    return;
                }

                var tokenClient = new TokenClient(new Uri(pendingIdp.TokenUrl), pendingIdp.AuthClientAppId, pendingIdp.AuthClientSecret);
                var response = await tokenClient.RequestTokenFromAuthorizationCodeAsync(idpResponse.Code, pendingIdp.RedirectUrl, pendingRequest.CodeVerifier);
                // The verifier belongs to this one attempt.
                pendingRequest = null;
                if (response.IsHttpError || response.IsError || string.IsNullOrWhiteSpace(response.AccessToken))
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.LOGIN_FAILEDTITLE, JargonManager.LOGIN_SSOLOGINERROR, response.Error, null);
                    return;
                }

                var credential = Credential.CreateCredential(new OAuthToken(response.IssuedAt, response.ExpiresIn, response.TokenType, response.AccessToken, response.RefreshToken));
                if (credential == null)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.LOGIN_FAILEDTITLE, JargonManager.LOGIN_FAILED, "Unreadable access token", null);
                    return;
                }

                Services.Get<CredentialStore>().InitialLogin = idpResponse.InitialLogin;
                await LoginWithCredential(credential);
            }
            catch (Exception ex)
            {
                Logger.LogException("LoginManager.HandleIdpResponse", ex);
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.LOGIN_FAILEDTITLE, ex, null);
            }
            finally
            {
                IsProcessingRequest = false;
            }
        }

        public void CreateAccountFromButton(string firstName, string lastName, string email, string password, string promoCode, string signupEnvironment,
            string company, string companySize, string industry, string jobTitle, string phone, string country, bool termsServiceAccepted)
        {
            if (IsProcessingRequest)
            {
                return;
            }
            IsProcessingRequest = true;
            isRelogin = false;
            Threads.InvokeToWorkerThread(async () =>
            {
                var deviceManager = Services.Get<DeviceManager>();
                try
                {
                    deviceManager.ShowOverlayWaitingIndicator();
                    var result = await Services.Get<UserManager>().CreateAccount(firstName, lastName, email, password, promoCode, signupEnvironment,
                        company, companySize, industry, jobTitle, phone, country, termsServiceAccepted);
                    if (!result.Success)
                    {
                        EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.SIGNUP_FAILED, result.ErrorMessage, result.ErrorDetails, null);
                        return;
                    }

                    var credential = result.AuthToken != null ? Credential.CreateCredential(result.AuthToken) : null;
                    if (credential == null)
                    {
                        // The account exists but came without a usable token, so the user signs in.
                        EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.SIGNUP_FAILED, JargonManager.SIGNUP_LOGINFAILED, JargonManager.BUTTON_OK, null);
                        Services.Get<NavigationManager>().GoToLoginScreen();
                        return;
                    }

                    Services.Get<CredentialStore>().InitialLogin = true;
                    await LoginWithCredential(credential);
                }
                catch (Exception ex)
                {
                    Logger.LogException("LoginManager.CreateAccountFromButton", ex);
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.SIGNUP_FAILED, ex, null);
                }
                finally
                {
                    deviceManager.HideOverlayWaitingIndicator();
                    IsProcessingRequest = false;
                }
            });
        }

        private async Task LoginWithCredential(Credential credential)
        {
            var credentialStore = Services.Get<CredentialStore>();
            var navigationManager = Services.Get<NavigationManager>();
            var newUserId = await credentialStore.GetUserIdFromCredentials(credential);
            var previousUser = credentialStore.CurrentUser;

            if (previousUser != null && previousUser.Id != newUserId)
            {
                if (isRelogin)
                {
                    // A relogin must be the user whose data is kept on the device.
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.LOGIN_FAILEDTITLE, credentialStore.AddUserNameToMessage(JargonManager.LOGIN_USERNAMEUSERIDMISMATCH), JargonManager.BUTTON_OK, null);
                    return;
                }
                // Another user's leftovers were given up on the unsaved-data warning; they must not
                // mix with this user's data.
                await ResetUserData();
            }

            var syncManager = Services.Get<SyncManager>();
            // A forced stop (for example after a rejected refresh token) would cancel the login
            // sync, so syncing is switched back on first.
            if (syncManager.IsAllSyncingStopped)
            {
                syncManager.StartBackgroundSync(SyncManager.SyncType.None, false);
            }

            if (!isRelogin)
            {
                navigationManager.ShowLoginSyncScreen();
            }

            ReturnValue<WSResult, string> result;
            IsLoginSyncing = true;
            try
            {
                result = await syncManager.LoginSync(credential);
            }
            finally
            {
                IsLoginSyncing = false;
            }

            if (result.ReturnStatus != WSResult.Success)
            {
                Logger.Log(LogLevel.Error, "Login sync failed: " + result.ReturnStatus + " " + result.ExtraInformation);
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.LOGIN_FAILEDTITLE, JargonManager.SYNC_LOGINSYNCERROR, result.ExtraInformation, null);
                if (!isRelogin)
                {
                    navigationManager.GoToLoginScreen();
                }
                return;
            }

            // The new sync engine stores the credentials itself; the legacy login sync already
            // stored them.
            if (!credentialStore.IsLoggedIn)
            {
                await credentialStore.SetCredentials(credential);
            }

            if (isRelogin)
            {
                isRelogin = false;
                EncapsulatedSingleton<FullScreenAlert>.SingletonInstance.Hide();
                if (Services.TryGet(out InactivityManager inactivityManager))
                {
                    inactivityManager.StartInactivityTimer();
                }
                return;
            }

            navigationManager.OpenTourOrLandingPage();
        }

        #endregion

        #region Logout

        /// <summary>
        /// Logs out after saving the user's data; unsaved data is kept and the user is asked what
        /// to do with it. logoutByConsole logs out at once, as the server ordered.
        /// </summary>
        public async Task<bool> TryLogout(bool logoutByConsole = false)
        {
            if (logoutByConsole)
            {
                Logger.Log(LogLevel.Info, "Logout ordered by the server");
                await ForceLogout();
                return true;
            }
            return await TryLogoutWithDataPreservation();
        }

        public async Task<bool> TryLogoutWithDataPreservation()
        {
            if (await AttemptLogout())
            {
                await ForceLogout();
                return true;
            }

            // Nothing is deleted: the user can log in again to save the data, or leave it.
            FullScreenAlert.ShowUnsavedDataWarning();
            return false;
        }

        /// <summary>
        /// Sends the user's unsynced data to the server; true when nothing is left to lose.
        /// </summary>
        public async Task<bool> AttemptLogout()
        {
            if (!HasUserData)
            {
                return true;
            }
            if (!Services.Get<CredentialStore>().IsLoggedIn || !Services.Get<ConnectionManagerBase>().HasConnection())
            {
                return false;
            }

            var saved = await Task.Run(() => Services.Get<SyncManager>().SaveUserDataOnLogout());
            return saved && !HasUserData;
        }

        /// <summary>
        /// Logs out whatever is still unsynced: the user's data, files and credentials are removed
        /// and the login page is shown.
        /// </summary>
        public async Task ForceLogout()
        {
            Logger.Log(LogLevel.Info, "LoginManager logout");
            if (Services.TryGet(out SyncManager syncManager))
            {
                syncManager.StopBackgroundSync();
            }
            if (Services.TryGet(out InactivityManager inactivityManager))
            {
                inactivityManager.HideWarningAlert();
                inactivityManager.StopInactivityTimer();
            }

            await ResetUserData();
            await Services.Get<DeviceManager>().ClearCookies();

            if (FullScreenAlert.SingletonInstance.IsShowing)
            {
                FullScreenAlert.SingletonInstance.Hide();
            }
            Services.Get<NavigationManager>().GoToLoginScreen();
        }

        public void LogoutFromSettingsButton()
        {
            Threads.InvokeToWorkerThread(async () =>
            {
                var deviceManager = Services.Get<DeviceManager>();
                deviceManager.ShowOverlayWaitingIndicator();
                try
                {
                    await TryLogout();
                }
                catch (Exception ex)
                {
                    Logger.LogException("LoginManager.LogoutFromSettingsButton", ex);
                }
                finally
                {
                    deviceManager.HideOverlayWaitingIndicator();
                }
            });
        }

        /// <summary>
        /// The session ended elsewhere (token rejected, or the app closed before a logout got
        /// through); the user may log in again to keep the data, or log out.
        /// </summary>
        public void HandleRemoteLogout()
        {
            Logger.Log(LogLevel.Info, "Remote logout");
            FullScreenAlert.ShowReloginAlert(FullScreenAlertType.RemoteLogout);
        }

        /// <summary>
        /// Forgets the tokens only; the user and the data stay for a relogin.
        /// </summary>
        public async Task ClearCredentials()
        {
            await Services.Get<CredentialStore>().ClearCredentials();
        }

        public void ResetDatabaseAndSendToLogin()
        {
            Services.Get<Database>().ClearDatabase();
            if (Services.TryGet(out Mobile.Common.ISyncService syncService))
            {
                syncService.ClearDatabase();
            }
            _device = null;
            Services.Get<NavigationManager>().GoToLoginScreen();
        }

        private async Task ResetUserData()
        {
            Services.Get<Database>().ClearDatabase();
            if (Services.TryGet(out Mobile.Common.ISyncService syncService))
            {
                syncService.ClearDatabase();
                await syncService.DeleteAllLocalFiles();
            }
            await Services.Get<FileManager>().DeleteFileDirectories();
            await Services.Get<CredentialStore>().ClearCredentialsAndCurrentUser();
            await Services.Get<SearchManager>().RefreshSearchLists(null);
            _device = null;
        }

        #endregion
    }
}
