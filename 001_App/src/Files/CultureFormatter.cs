using System;
using System.Globalization;

namespace App.Files
{
    /// <summary>
    /// Formats the values of the XML fields: a format of digits only ({0:2}, {0:4}, {0:8}) writes an
    /// integer, or a bool as 1 or 0, as that many upper-case hex digits, which the readers parse
    /// back with NumberStyles.HexNumber. Any other format is applied with the invariant culture.
    /// </summary>
    public class CultureFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            int digits;
            if (arg is bool)
                arg = (bool)arg ? 1 : 0;
            if (format != null && int.TryParse(format, NumberStyles.None, CultureInfo.InvariantCulture, out digits) && digits > 0 && digits <= 16
                && (arg is byte || arg is sbyte || arg is short || arg is ushort || arg is int || arg is uint || arg is long || arg is ulong || arg is Enum))
            {
                ulong value = arg is ulong ? (ulong)arg : unchecked((ulong)Convert.ToInt64(arg, CultureInfo.InvariantCulture));
                if (digits < 16)
                    value &= (1UL << (digits * 4)) - 1;
                return value.ToString("X" + digits, CultureInfo.InvariantCulture);
            }
            IFormattable formattable = arg as IFormattable;
            if (formattable != null)
                return formattable.ToString(format, CultureInfo.InvariantCulture);
            return arg == null ? String.Empty : arg.ToString();
        }
    }
}
