/*
 * Supplies the current UTC time and a local UTC offset computed once, and saves or loads
 * timestamps as tick strings in the Database settings store when one is registered.
 */
using System;
using DrabeRia.Common.Utilities;
using Client.Core.DataLayer;
using Client.Core.Helpers;

namespace Client.Core.ServiceAccessLayer
{
    /// <summary>
    /// UtcOffsetMinutes is computed once when the type initializes. UtcNow round-trips through its
    /// string form, which drops the fractional seconds, and the conversion to int rounds that away;
    /// e.g. at UTC+2 the difference is about 120.01 minutes, giving 120.
    /// </summary>
    public class TimeManager
    {
        // Calculates the number of minutes between UTC and local time
        public static readonly int UtcOffsetMinutes = Convert.ToInt32((DateTime.Now - DateTime.Parse(DateTime.UtcNow.ToString())).TotalMinutes);

        /// <summary>
        /// Virtual so tests can easily set it to a fixed value.
        /// </summary>
        public virtual DateTimeOffset CurrentTime
        {
            get { return DateTimeOffset.UtcNow; }
        }

        /// <summary>
        /// Only the DateTimeOffset's clock ticks are stored, not its offset, and
        /// GetTimeFromDatabase rebuilds the value with a zero offset, so values round-trip exactly
        /// when stored in UTC. Without a Database this does nothing.
        /// </summary>
        public virtual void StoreTimeInDatabase(DateTimeOffset time, string key)
        {
            if (Services.IsSet<Database>())
            {
                Services.Get<Database>().SetSetting(key, time.Ticks.ToString());
            }
        }

        /// <summary>
        /// Returns defaultValue when no Database is registered, or when the setting is blank or
        /// doesn't parse as a long.
        /// </summary>
        public virtual DateTimeOffset GetTimeFromDatabase(string key, DateTimeOffset defaultValue)
        {
            string ticksAsString = null;
            if (Services.IsSet<Database>())
            {
                ticksAsString = Services.Get<Database>().GetSettingByKey(key);
            }
            long ticks;
            if (string.IsNullOrWhiteSpace(ticksAsString) || !long.TryParse(ticksAsString, out ticks))
            {
                return defaultValue;
            }
            return new DateTimeOffset(ticks, TimeSpan.Zero);
        }
    }
}
