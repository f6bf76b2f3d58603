/*
 * Plain data holder for one history entry: a timestamp, a time string, a HistoryType and text.
 */
using System;

namespace Client.Core.BusinessLayer.FormLayer
{
    public class FormHistoryItem
    {
        public DateTime TimeStamp { get; set; }

        public string DateTimeText { get; set; }

        public HistoryType Type { get; set; }

        public string Text { get; set; }
    }
}
