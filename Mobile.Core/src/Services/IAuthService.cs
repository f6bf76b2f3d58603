/*
 * Exposes the signed-in session asynchronously: login and access-mode checks, client and user ids,
 * user name, access tokens with their expiry, and a request to log in again.
 */
using Mobile.Common.Services;
using System;
using System.Threading.Tasks;

namespace Mobile.Core.Services;

public interface IAuthService
{
    Task<bool> IsLoggedIn();
    Task<bool> IsSso();
    Task<bool> IsSpecialAccess();
    Task<Guid> GetClientId();
    Task<Guid> GetUserId();
    Task<string> GetUserName();
    Task<string> GetOrRefreshAccessToken();
    Task<string> GetCurrentAccessToken();
    Task<DateTime?> GetAccessTokenExpiresAtUtc();
    Task RequestRelogin();
}
