/*
 * Keeps the SSO URL under a single CredentialStore local-storage key; SSO counts as enabled
 * whenever that stored value is not blank.
 */
using System;
using Client.Core.Helpers;

namespace Client.Core.ServiceAccessLayer.SSO
{
    public class SSOManager
    {
        static readonly string SSOURL_LocalStorageKey = "SSOUrl";

        public string SSOUrl => Services.Get<CredentialStore>().GetLocalStorageValue(SSOURL_LocalStorageKey);

        public virtual bool IsSSO => !String.IsNullOrWhiteSpace(SSOUrl);

        public static void SaveSSOUrl(string url)
        {
            Services.Get<CredentialStore>().SetLocalStorageValue(SSOURL_LocalStorageKey, url);
        }

        /// <summary>
        /// Clearing writes an empty string rather than removing the key, which is enough for IsSSO
        /// to turn false.
        /// </summary>
        public static void ClearSSOUrl()
        {
            Services.Get<CredentialStore>().SetLocalStorageValue(SSOURL_LocalStorageKey, "");
        }
    }
}
