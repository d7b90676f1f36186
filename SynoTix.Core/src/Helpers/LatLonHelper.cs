using System;
using System.Globalization;

namespace SynoTix.Core.Helpers
{
    public static class LatLonHelper
    {
        /// <summary>
        /// The point as degrees, minutes and seconds (to a tenth), e.g. 52°22'12.7"N 4°53'42.7"E.
        /// </summary>
        public static string ToDegreeString(double lat, double lon)
        {
            return ToDegreeString(lat, "N", "S") + " " + ToDegreeString(lon, "E", "W");
        }

        private static string ToDegreeString(double value, string positive, string negative)
        {
            // Rounded once to tenths of a second, so 59.96 seconds carries into the next minute.
            var tenths = (long)Math.Round(Math.Abs(value) * 36000);
            return string.Format(CultureInfo.InvariantCulture, "{0}°{1}'{2:0.0}\"{3}",
                tenths / 36000, tenths / 600 % 60, tenths % 600 / 10.0, value < 0 ? negative : positive);
        }
    }
}
