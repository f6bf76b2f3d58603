/*
 * Reads attachment and audio metadata stored as JSON in field values and formats sizes and
 * durations as display text. Blank input gives an empty list for attachments but null for audio.
 */
using DrabeRia.Common.PdfGenerator.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    public class FileAttachmentHelper
    {
        public static List<FileAttachment> GetFileAttachmentValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return new List<FileAttachment>();
            }

            return JsonConvert.DeserializeObject<List<FileAttachment>>(value);
        }
        public static FileAttachment GetAudioValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<FileAttachment>(value);
        }

        /// <summary>
        /// Uses whole-number division in binary units, so 1536 shows as "1 KB" and 1048576 as "1
        /// MB"; anything under 1024 is shown in bytes.
        /// </summary>
        public static string FormatFileSize(int value)
        {
            if(value >= 1024 && value < Math.Pow(1024, 2))
            {
                return (value / 1024).ToString() + " KB";
            }
            else if(value >= Math.Pow(1024, 2))
            {
                return (value / 1024 / 1024).ToString() + " MB";
            }
            else
            {
                return value.ToString() + " B";
            }
        }

        /// <summary>
        /// Drops the fractional part and pads seconds to two digits but not minutes, so 125.7
        /// becomes "2:05" and 3600 becomes "60:00".
        /// </summary>
        public static string FormatAudioLength(double? seconds)
        {
            if(seconds == null)
            {
                return "0:00";
            }

            var minutes = (int)Math.Floor(seconds.Value) / 60;
            var sec = (int)Math.Floor(seconds.Value) % 60;

            return string.Format("{0}:{1}", minutes, sec >= 10 ? sec.ToString() : "0" + sec.ToString());
        }
    }

    

    /// <summary>
    /// Shape of one JSON attachment entry as read by the parsing methods above; properties missing
    /// from the JSON keep their defaults.
    /// </summary>
    public class FileAttachment
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public int Size { get; set; }
        public double? Length { get; set; }
        public string Type { get; set; }
        public DateTime TimeStamp { get; set; }
        public Guid FileId { get; set; }
    }
}
