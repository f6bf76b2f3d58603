using System;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Reads enum values that are stored as PDF names spelling the member name.
	/// </summary>
	internal static class EnumHelper
	{
		/// <summary>
		/// The member of T named by value (a leading '/' is skipped); defaultValue when value is
		/// empty or names no member.
		/// </summary>
		internal static T ParseEnum<T>(string value, T defaultValue) where T : struct
		{
			if (string.IsNullOrEmpty(value))
			{
				return defaultValue;
			}
			if (value[0] == '/')
			{
				value = value.Substring(1);
			}
			T result;
			if (value.Length > 0 && !char.IsDigit(value[0]) && value[0] != '-' && Enum.TryParse(value, false, out result))
			{
				return result;
			}
			return defaultValue;
		}
	}
}
