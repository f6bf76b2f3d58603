using System;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Time zone helper of the date writers. LocalTimeZone holds the same helper under another
	/// name; this member hands on to it.
	/// </summary>
	internal static class TimeZoneHelper
	{
		/// <summary>
		/// The local time zone's offset from UTC at date.
		/// </summary>
		internal static TimeSpan RebuildControl(DateTime date)
		{
			return LocalTimeZone.GetUtcOffset(date);
		}
	}
}
