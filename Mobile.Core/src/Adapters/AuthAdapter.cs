/*
 * Answers authentication questions for the mobile layer by reading credentials from the credential
 * store, and for the SSO and special-access flags by parsing claims out of the stored access
 * token. Clearing credentials is delegated to the login manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core;
using Client.Core.Authentication;
using Client.Core.ServiceAccessLayer;

namespace Mobile.Core.Adapters;

public class AuthAdapter : IAuthAdapter
{
    private CredentialStore _credentialStore => Client.Core.Helpers.Services.Get<CredentialStore>();
    private LoginManager _loginManager => Client.Core.Helpers.Services.Get<LoginManager>();

    public async Task<bool> IsLoggedIn()
    {
        return _credentialStore.IsLoggedIn;
    }

    public async Task<bool> IsSso()
    {
        // A missing token, or one the parser returns null for, yields false.
        return IdpTokenParser.ParseToken(await GetCurrentAccessToken())?.useSSO ?? false;
    }

    public async Task<bool> IsSpecialAccess()
    {
        return IdpTokenParser.ParseToken(await GetCurrentAccessToken())?.specialAccess ?? false;
    }

    public async Task<Guid> GetClientId()
    {
        var result = await _credentialStore.GetClientIdFromCredentials();
        // With no stored credentials the nullable id becomes Guid.Empty, so callers see an empty
        // Guid rather than null.
        return result.GetValueOrDefault();
    }

    public async Task<Guid> GetUserId()
    {
        var result = await _credentialStore.GetUserIdFromCredentials();
        return result.GetValueOrDefault();
    }

    public async Task<string> GetUserName()
    {
        var credentials = await _credentialStore.GetCredentials();
        return credentials?.Username;
    }

    public async Task<string> GetCurrentAccessToken()
    {
        var credentials = await _credentialStore.GetCredentials();
        return credentials?.AuthToken?.AccessToken;
    }

    public Task<string> GetOrRefreshAccessToken()
    {
        // Runs the credential request on the thread pool and goes through
        // RequestValidAuthCredentials, unlike GetCurrentAccessToken, which returns the stored
        // token as is.
        return Task.Run(async () =>
        {
            var credentials = await _credentialStore.RequestValidAuthCredentials(false);
            return credentials?.AuthToken?.AccessToken;
        });
    }

    public async Task<DateTime?> GetAccessTokenExpiresAtUtc()
    {
        var credentials = await _credentialStore.GetCredentials();
        var x = credentials?.AuthToken?.IssuedAt;
        if (x == null) return null;
        // Expiry is issue time plus ExpiresIn seconds, e.g. issued at 08:00 with ExpiresIn 3600
        // gives 09:00.
        var y = TimeSpan.FromSeconds(credentials.AuthToken.ExpiresIn);

        var expiresAtUtc = x != null ? x + y : null;

        return expiresAtUtc;
    }

    public void SetClientCredentialsCurrentUserGroupIds(IEnumerable<Guid> currentUserGroupIds)
    {
        // ToList takes a snapshot, so later changes to the caller's sequence do not reach the
        // store.
        _credentialStore.CurrentUserGroupIds = currentUserGroupIds.ToList();
    }

    public async Task ClearCredentials()
    {
        await _loginManager.ClearCredentials();
    }
}
