using System;
using System.Globalization;

namespace App.Settings
{
    /// <summary>
    /// Number parsing for positioning sentences: invariant culture, '.' as the decimal point.
    /// </summary>
    internal class ValueParser
    {
        public static readonly IFormatProvider Provider = CultureInfo.InvariantCulture;

        /// <summary>
        /// Reads a coordinate written as degrees and minutes (ddmm.mmmm or dddmm.mmmm) with its
        /// hemisphere letter: "4807.038","N" gives 48.1173; south and west are negative. Text
        /// that does not parse gives 0.
        /// </summary>
        public static double ParseCoordinate(string value, string hemisphere)
        {
            double number;
            if (!TryParse(value, out number))
                return 0.0;
            double degrees = Math.Floor(number / 100.0);
            double result = degrees + (number - degrees * 100.0) / 60.0;
            if (hemisphere == "S" || hemisphere == "W")
                result = -result;
            return result;
        }

        /// <summary>
        /// On failure the value is 0 and the result false.
        /// </summary>
        public static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, Provider, out value);
        }

        public static bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, Provider, out value);
        }

        /// <summary>
        /// Text that does not parse gives 0.
        /// </summary>
        public static int ParseInt(string text)
        {
            int value;
            TryParse(text, out value);
            return value;
        }
    }
}
