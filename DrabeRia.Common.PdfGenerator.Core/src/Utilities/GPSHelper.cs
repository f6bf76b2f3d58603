/*
 * Parses a location value stored as JSON into a GPSValue, or returns null when the text is blank.
 */
using Newtonsoft.Json;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    class GPSHelper
    {
        public static GPSValue GetGPSValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<GPSValue>(value);
        }
    }

    class GPSValue
    {
        public string AttachmentId { get; set; }

        public string FileId { get; set; }

        /// <summary>
        /// Coordinates and accuracy are nullable, so a value carrying only Error can be read
        /// without them.
        /// </summary>
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? Accuracy { get; set; }

        public string Error { get; set; }
    }
}
