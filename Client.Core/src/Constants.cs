/*
 * Shared placeholder text and a static, assignable wait-time value.
 */
namespace Client.Core
{
    public static class Constants
    {
        public const string PendingAutoNumberText = "[##AUTO##]";

        public static int MAX_UI_WAIT_TIME = 500;
    }
}
