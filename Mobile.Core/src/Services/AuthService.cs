/*
 * Answers login-state, identity and access-token queries by awaiting the same-named calls on the
 * injected auth adapter and returning their results unchanged. RequestRelogin is the only member
 * that does more: it clears stored credentials and then shows a full-screen relogin alert.
 */
using Client.Core.ServiceAccessLayer;
using Mobile.Core.Adapters;
using System;
using System.Threading.Tasks;

namespace Mobile.Core.Services
{
    public class AuthService : IAuthService
    {
        private readonly IAuthAdapter _authAdapter;

        public AuthService(IAuthAdapter authAdapter)
        {
            _authAdapter = authAdapter;
        }

        public async Task<bool> IsLoggedIn()
        {
            return await _authAdapter.IsLoggedIn();
        }

        public async Task<bool> IsSso()
        {
            return await _authAdapter.IsSso();
        }

        public async Task<bool> IsSpecialAccess()
        {
            return await _authAdapter.IsSpecialAccess();
        }

        public async Task<Guid> GetClientId()
        {
            return await _authAdapter.GetClientId();
        }

        public async Task<Guid> GetUserId()
        {
            return await _authAdapter.GetUserId();
        }

        public async Task<string> GetUserName()
        {
            return await _authAdapter.GetUserName();
        }

        public async Task<string> GetCurrentAccessToken()
        {
            return await _authAdapter.GetCurrentAccessToken();
        }

        public async Task<string> GetOrRefreshAccessToken()
        {
            return await _authAdapter.GetOrRefreshAccessToken();
        }

        public async Task<DateTime?> GetAccessTokenExpiresAtUtc()
        {
            return await _authAdapter.GetAccessTokenExpiresAtUtc();
        }

        public async Task RequestRelogin()
        {
            // Credentials are cleared first, so the alert appears only after that await completes;
            // it is raised with the unsaved-data warning type.
            await _authAdapter.ClearCredentials();
            FullScreenAlert.ShowReloginAlert(FullScreenAlertType.UnsavedDataWarning);
        }
    }
}
