/*
 * Holds settings for a text stamp: an on/off flag, the text, font name, size and foreground
 * colour.
 */
namespace Client.Core.ServiceAccessLayer
{
    public class DateStampOptions
    {
        public bool DateStamp { get; set; }
        public string Text { get; set; }
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public string ForegroundColor { get; set; }
    }
}
