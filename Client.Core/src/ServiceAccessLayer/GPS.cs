/*
 * Turns decimal coordinates into hemisphere letters and a degrees, minutes and seconds string of
 * numerator/denominator pairs. The sign of a value only picks the letter, while the conversion
 * uses its magnitude alone and reuses one shared builder.
 */
using System.Text;

namespace Client.Core.ServiceAccessLayer
{
    public static class GPS
    {
        private static StringBuilder sb = new StringBuilder(20);

        public static string GetLatitudeRef(double latitude)
        {
            // Zero counts as north.
            return latitude < 0 ? "S" : "N";
        }

        public static string GetLongitudeRef(double longitude)
        {
            // Zero counts as east.
            return longitude < 0 ? "W" : "E";
        }

        /// <summary>
        /// Converts the coordinates from decimal to degrees, minutes and seconds.
        /// </summary>
        /// <param name="coordinate">Coordinate.</param>
        public static string ConvertToGPSCoordinates(double coordinate)
        {
            //Get the absolute values for the coordinate value.
            coordinate = System.Math.Abs(coordinate);

            // For 10.515625: degrees 10, then 630.9375 minus 600 leaves 30.9375, so minutes 30,
            // then 1856.25 minus 1800 leaves 56.25, giving seconds 56250 and
            // "10/1,30/1,56250/1000,".
            var degrees = (int)coordinate;
            coordinate *= 60;
            coordinate -= degrees * 60.0;
            var minutes = (int)coordinate;
            coordinate *= 60;
            coordinate -= minutes * 60.0;
            var seconds = (int)(coordinate * 1000.0);

            // The builder is shared by every call, so earlier output is cleared before appending.
            sb.Length = 0;

            sb.Append(degrees);
            sb.Append("/1,");
            sb.Append(minutes);
            sb.Append("/1,");
            sb.Append(seconds);
            sb.Append("/1000,");
            return sb.ToString();
        }
    }
}
