using System;

namespace Client.Core.Authentication
{
    /// <summary>
    /// The tokens from the identity provider's token endpoint. ExpiresIn is in seconds from
    /// IssuedAt (UTC). Stored by the platform credential stores as JSON and read back through the
    /// constructor.
    /// </summary>
    public class OAuthToken
    {
        public OAuthToken(DateTime? issuedAt, int expiresIn, string tokenType, string accessToken, string refreshToken)
        {
            IssuedAt = issuedAt;
            ExpiresIn = expiresIn;
            TokenType = tokenType;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        public DateTime? IssuedAt { get; set; }
        public int ExpiresIn { get; set; }
        public string TokenType { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
