/*
 * Holds one position reading: optional latitude, longitude, altitude and accuracy, plus an Error
 * string.
 */
namespace Client.Core.ServiceAccessLayer
{
    public class Location
    {
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? Altitude { get; set; }

        public int? Accuracy { get; set; }

        public string Error { get; set; }
    }
}
