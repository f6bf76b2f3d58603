/*
 * Platform kinds; Unknown is last, so the default zero value is iOS.
 */
namespace Client.Core.ServiceAccessLayer
{
    public enum Platform
    {
        iOS,
        Android,
        Windows,
        DBSyncer,
        Unknown
    }
}
