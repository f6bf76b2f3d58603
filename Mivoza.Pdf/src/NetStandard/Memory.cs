/*
 * Returns the local time zone's offset from UTC at a given time, so the daylight saving rules for
 * that time apply.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class Memory
    {
        public Memory()
        {
        }


        internal static System.TimeSpan FindDialog(System.DateTime categoryInstance)
        {
            return System.TimeZoneInfo.Local.GetUtcOffset(categoryInstance);
        }
    }
}
