using System;
using System.Globalization;

namespace Infra.TypeExtension
{
    public static class MyDate
    {
        private static readonly string[] formatos = { "d/M/yyyy", "ddMMyyyy", "d/M/yy", "ddMMyy" };

        /// <summary>A date typed as dd/MM/yyyy (or bare digits ddMMyyyy); DateTime.MinValue when blank or not a date.</summary>
        public static DateTime FormatAndParse(this string texto)
        {
            return DateTime.TryParseExact(texto?.Trim(), formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                ? data
                : DateTime.MinValue;
        }

        public static DateTime ToUtc(this DateTime data)
        {
            return data.ToUniversalTime();
        }
    }
}
