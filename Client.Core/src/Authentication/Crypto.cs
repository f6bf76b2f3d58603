/*
 * Generates the PKCE code verifier and its S256 challenge, both as unpadded base64url strings.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Client.Core.Authentication
{
    public class Crypto
    {
        public static string CreateCodeVerifier()
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                // 64 random bytes encode to 88 base64 characters ending in "=="; trimming the
                // padding leaves 86, inside the 43 to 128 characters PKCE allows.
                var bytes = new byte[64];
                rng.GetBytes(bytes);
                return Base64UrlEncode(bytes);
            }
        }

        public static string CreateCodeChallenge(string codeVerifier)
        {
            var challengeBytes = Encoding.UTF8.GetBytes(codeVerifier);
            // The 32-byte SHA-256 hash encodes to 43 characters once the padding is trimmed.
            return Base64UrlEncode(SHA256.Create().ComputeHash(challengeBytes));
        }

        private static string Base64UrlEncode(byte[] data)
        {
            return Convert.ToBase64String(data).Replace("+", "-").Replace("/", "_").TrimEnd('=');
        }
    }
}
