using System;

namespace Client.Core.BusinessLayer.FormLayer.ValuesTypes
{
    /// <summary>
    /// DateTimeValue holds the value, and DisplayText the formatted form of it.
    /// </summary>
    public class DateValue : ValueTypeBase
    {
        // This is the formatted string that is used to display the date in the cells/fields.
        public string? DisplayText { get; set; }
        public DateTimeOffset? DateTimeValue { get; set; }
    }
}
