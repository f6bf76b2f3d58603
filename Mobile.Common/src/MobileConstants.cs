/*
 * Shared string constants; FileStoragePrefix is also exposed by SharedAccessSignature.
 */
namespace Mobile.Common
{
    public class MobileConstants
    {
        public const string FileStoragePrefix = "filestorage";

        public const string UpdateNotifyStorageKey = "UpdateNotifyCadence";
    }
}
