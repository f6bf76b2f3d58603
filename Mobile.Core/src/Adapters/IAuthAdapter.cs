/*
 * Declares asynchronous queries about the signed-in session (login state, SSO, special access,
 * user name, client and user ids), plus access-token retrieval and credential clearing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mobile.Core.Adapters;

public interface IAuthAdapter
{
    Task<bool> IsLoggedIn();
    Task<bool> IsSso();
    Task<bool> IsSpecialAccess();
    Task<string> GetUserName();
    Task<Guid> GetClientId();
    Task<Guid> GetUserId();
    Task<string> GetOrRefreshAccessToken();
    Task<string> GetCurrentAccessToken();
    /// <summary>
    /// Expiry is nullable, so callers must handle a token with no known expiry.
    /// </summary>
    Task<DateTime?> GetAccessTokenExpiresAtUtc();
    void SetClientCredentialsCurrentUserGroupIds(IEnumerable<Guid> currentUserGroupIds);
    Task ClearCredentials();
}
