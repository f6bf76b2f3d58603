/*
 * Holds the app configuration values, including a nested feature-flag object, and offers IsValid
 * to check that the accounts URL and the auth client id and secret are present.
 */
namespace Client.Core.ServiceAccessLayer
{
    public class MobileAppConfiguration
    {
        private string _accountsUrl;

        public string AccountsUrl
        {
            get
            {
                return _accountsUrl;
            }
            set
            {
                _accountsUrl = value;
            }
        }
        public string AuthClientAppId { get; set; }
        public string AuthClientSecret { get; set; }
        public string SegmentApiKey { get; set; }
        public string OnboardingTemplate { get; set; }
        public string OnboardingFolder { get; set; }
        public string OnboardingVideo { get; set; }
        public string UpgradeVideo { get; set; }
        public MobileAppConfigurationFeatures Features { get; set; }
    }

    public class MobileAppConfigurationFeatures
    {
        public bool NewSignup { get; set; }
    }

    public static class MobileAppConfigurationExtensions
    {
        /// <summary>
        /// Only these three fields must be non-blank, and the others may be null. config itself
        /// must not be null, since every check dereferences it.
        /// </summary>
        public static bool IsValid(this MobileAppConfiguration config)
        {
            if (string.IsNullOrWhiteSpace(config.AccountsUrl)) return false;
            if (string.IsNullOrWhiteSpace(config.AuthClientAppId)) return false;
            if (string.IsNullOrWhiteSpace(config.AuthClientSecret)) return false;
            return true;
        }
    }
}
