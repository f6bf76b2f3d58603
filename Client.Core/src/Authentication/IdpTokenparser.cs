/*
 * Decodes the middle (payload) part of a three-part JWT into an IdpAccessToken. It logs and
 * returns null when the token is empty, has the wrong number of parts, or has a payload that
 * cannot be decoded.
 */
using Client.Core.ServiceAccessLayer;
using Newtonsoft.Json;
using System;

namespace Client.Core.Authentication
{
    public class IdpTokenParser
    {
        public static IdpAccessToken ParseToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return null;
            var tokens = token.Split('.');
            if (tokens.Length != 3)
            {
                Logger.Log(LogLevel.Error, "ID token did not contain three parts: " + tokens.Length + " part(s) found");
                return null;
            }

            // The payload is base64url, so mapping '-' and '_' back and padding to a multiple of
            // four lets the standard decoder read it; for example, a 10-character segment gets two
            // '='. A length one past a multiple of four gets three '=' and fails to decode, which
            // takes the catch path.
            var jwtMid = tokens[1].Replace('-', '+').Replace('_', '/');
            if (jwtMid.Length % 4 != 0)
            {
                var addLen = 4 - (jwtMid.Length % 4);
                for (var i = 0; i < addLen; i++)
                {
                    jwtMid += "=";
                }
            }

            var decodedMid = "";
            try
            {
                var decodedBytes = Convert.FromBase64String(jwtMid);
                decodedMid = System.Text.ASCIIEncoding.UTF8.GetString(decodedBytes, 0, decodedBytes.Length);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, "Unable to decode second part of id token: " + jwtMid + "  exception = " + ex.Message);
                return null;
            }

            if (string.IsNullOrEmpty(decodedMid))
            {
                Logger.Log(LogLevel.Error, "JSON result from base 64 decode was null or empty: " + jwtMid);
                return null;
            }

            return JsonConvert.DeserializeObject<IdpAccessToken>(decodedMid);
        }
    }
}
