using System.Text.RegularExpressions;

namespace Client.Core.Helpers
{
    /// <summary>
    /// Placeholders stored where an auto-number is still to come: "[##AUTO##]", or
    /// "[##AUTO:&lt;id&gt;##]" naming the auto-number it waits for.
    /// </summary>
    public static class AutoNumberHelper
    {
        private static readonly Regex placeholder = new Regex(@"\[##AUTO(:[^\]]*?)?##\]");

        public static string GetAutoNumberPlaceholder()
        {
            return Constants.PendingAutoNumberText;
        }

        public static string GetAutoNumberPlaceholder(string autoNumberId)
        {
            return $"[##AUTO:{autoNumberId}##]";
        }

        public static bool ContainsAutoNumberPlaceholder(string value)
        {
            return value != null && placeholder.IsMatch(value);
        }
    }
}
