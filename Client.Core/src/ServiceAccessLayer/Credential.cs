/*
 * Pairs a username with an OAuth token; instances come only from the CreateCredential factories,
 * one of which reads the username from the token itself.
 */
using Client.Core.Authentication;

namespace Client.Core.ServiceAccessLayer
{
    public class Credential
    {
        private Credential(string username, OAuthToken authToken)
        {
            Username = username;
            AuthToken = authToken;
        }

        public static Credential CreateCredential(string username, OAuthToken authToken)
        {
            return new Credential(username, authToken);
        }

        /// <summary>
        /// Takes the username from the name field of the parsed access token. A null result, or any
        /// exception (a null authToken included, since it is read inside the try), gives null, so
        /// callers must check the return value.
        /// </summary>
        public static Credential CreateCredential(OAuthToken authToken)
        {
            try
            {
                var idpToken = IdpTokenParser.ParseToken(authToken.AccessToken);
                if (idpToken != null)
                {
                    return new Credential(idpToken.name, authToken);
                }
            }
            catch (System.Exception e)
            {
                Logger.LogException("Error creating credential", e);
            }
            return null;
        }

        public string Username
        {
            get;
            private set;
        }
        public OAuthToken AuthToken
        {
            get;
            private set;
        }
    }
}
