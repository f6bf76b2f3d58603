/*
 * Decides expiry for an OAuthToken from IssuedAt plus ExpiresIn seconds, compared against
 * DateTime.UtcNow. A token with no IssuedAt always counts as expired.
 */
using System;

namespace Client.Core.Authentication
{
    public static class OAuthTokenExtensions
    {
        public static bool TokenHasExpired(this OAuthToken token)
        {
            if (!token.IssuedAt.HasValue)
            {
                return true;
            }
            return TokenExpirationDate(token) <= DateTime.UtcNow;
        }

        public static bool TokenWilExpireIn(this OAuthToken token, TimeSpan spanToExpireIn)
        {
            if (!token.IssuedAt.HasValue)
            {
                return true;
            }
            // For example, a token issued at 10:00 UTC with ExpiresIn 3600 expires at 11:00, so a
            // five-minute span returns true from 10:55 onward.
            return TokenExpirationDate(token) <= DateTime.UtcNow.Add(spanToExpireIn);
        }

        private static DateTime TokenExpirationDate(OAuthToken token)
        {
            return token.IssuedAt.Value.AddSeconds(token.ExpiresIn);
        }
    }
}
