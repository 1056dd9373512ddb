using System;
using System.Globalization;

namespace DRATAVEL.Converters
{
    /// <summary>
    /// Quota and capacity amounts as users write them: a number with an optional decimal unit
    /// prefix k, m, g or t and the unit, "b" for a quota (default "1gb") and "by" for a capacity
    /// (default "1gby"). For example, "1gb" is 1000000000 and "2.5m" is 2500000.
    /// </summary>
    public static class CapacityConverter
    {
        private const string Prefixes = "kmgt";

        /// <summary>
        /// A quota without any unit is taken as a plain number. Anything else throws, so an invalid
        /// quota fails before a request is sent.
        /// </summary>
        public static long ParseQuota(string argument)
        {
            var text = (argument ?? "").Trim().ToLowerInvariant();

            if (text.EndsWith("b"))
                text = text.Substring(0, text.Length - 1);

            var factor = 1m;
            var prefix = text.Length == 0 ? -1 : Prefixes.IndexOf(text[text.Length - 1]);

            if (prefix >= 0)
            {
                factor = (decimal)Math.Pow(1000, prefix + 1);
                text = text.Substring(0, text.Length - 1);
            }

            if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value))
                throw new ArgumentException($"E4937-21: quota \"{argument}\" was not understood.");

            return (long)(value * factor);
        }

        public static string FormatQuota(long value) => Format(value, "b");

        public static string FormatCapacity(long value) => Format(value, "by");

        /// <summary>
        /// Uses the largest prefix that leaves at least 1, with two decimals; below 1000 the plain
        /// number. For example, 2500000 with unit "b" prints as "2.50mb".
        /// </summary>
        private static string Format(long value, string unit)
        {
            var prefix = -1;
            var scaled = (decimal)value;

            while (prefix + 1 < Prefixes.Length && Math.Abs(scaled) >= 1000)
            {
                scaled /= 1000;
                prefix++;
            }

            return prefix < 0
                ? value.ToString(CultureInfo.InvariantCulture) + unit
                : scaled.ToString("0.00", CultureInfo.InvariantCulture) + Prefixes[prefix] + unit;
        }
    }
}
