/*
 * Converts DateTime values to and from three text forms. The first is the tick count in base 36
 * with lowercase digits. The second is a decimal "seconds.fraction" form of whole seconds plus
 * seven digits of 100-nanosecond ticks. The third is a formatted UTC string. All decoders return
 * values with Kind Utc, and DecodeDetect picks a decoder by testing the input against two regexes
 * in turn.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Common
{
    public static class DateTimeEncoding
    {
        private const string _table = "0123456789abcdefghijklmnopqrstuvwxyz";

        public static string EncodeBase36(this DateTime t)
        {
            return EncodeBase36(t.Ticks);
        }

        /// <summary>
        /// Takes base-36 digits from the low end and prepends each one; for example, 1,296 ticks
        /// (36 squared) gives "100". Zero or negative ticks give an empty string.
        /// </summary>
        public static string EncodeBase36(this long ticks)
        {
            var b = new StringBuilder();
            while (0 < ticks)
            {
                var n = (int)(ticks % 36);
                ticks /= 36;
                b.Insert(0, _table[n]);
            }
            return b.ToString();
        }

        /// <summary>
        /// Accepts only characters found in _table, so uppercase letters are rejected. A result
        /// above DateTime.MaxValue.Ticks makes the DateTime constructor throw
        /// ArgumentOutOfRangeException. The result is marked Utc whatever Kind the encoded value
        /// had.
        /// </summary>
        public static DateTime DecodeBase36(string s)
        {
            long a = 0;
            for (var i = 0; i < s.Length; i++)
            {
                var e = _table.IndexOf(s[i]);
                if (e < 0) throw new ArgumentException("E4560-07: unable to parse compact datetime.");
                a = 36 * a + e;
            }
            var t = new DateTime(a);
            return DateTime.SpecifyKind(t, DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns false for null, empty input or characters outside the table, but an out-of-range
        /// tick count still throws from the DateTime constructor.
        /// </summary>
        public static bool TryDecodeBase36(string s, out DateTime result)
        {
            long a = 0;
            result = default;
            if (!string.IsNullOrEmpty(s))
            {
                for (var i = 0; i < s.Length; i++)
                {
                    var e = _table.IndexOf(s[i]);
                    if (e < 0) return false;
                    a = 36 * a + e;
                }
                result = DateTime.SpecifyKind(new DateTime(a), DateTimeKind.Utc);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits the ticks into whole seconds and a seven-digit remainder; for example, 15,000,000
        /// ticks gives "1.5000000". The Kind is not recorded.
        /// </summary>
        public static string EncodeU10(DateTime t)
        {
            var e = t.Ticks;
            var p = e / 10_000_000;
            var f = e % 10_000_000;
            var r = string.Format("{0}.{1:D7}", p, f);
            return r;
        }

        /// <summary>
        /// Requires exactly one dot. The fraction is cut or right-padded to seven digits, so "1.5"
        /// reads as 1 second plus 5,000,000 ticks, which is 15,000,000 ticks. Values outside the
        /// DateTime tick range make the constructor throw rather than return false.
        /// </summary>
        public static bool TryDecodeU10(string s, out DateTime t)
        {
            t = default;
            if (!string.IsNullOrEmpty(s))
            {
                var parts = s.Split('.');
                if (parts.Length == 2)
                {
                    var f = parts[1];
                    if (7 < f.Length) f = f.Substring(0, 7);
                    else if (f.Length < 7) f = f.PadRight(7, '0');
                    if (long.TryParse(parts[0], out var p) && long.TryParse(f, out var q))
                    {
                        var n = p * 10_000_000 + q;
                        t = new DateTime(n, DateTimeKind.Utc);
                        return true;
                    }
                }
            }
            return false;
        }

        public static DateTime UniversalTimeFromString(string s)
        {
            var t = DateTime.Parse(s, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.AdjustToUniversal);
            return DateTime.SpecifyKind(t, DateTimeKind.Utc);
        }

        /// <summary>
        /// SpecifyKind relabels the value as UTC without converting it, so a Local time is written
        /// with its own clock reading. The K specifier then appends Z.
        /// </summary>
        public static string UniversalTimeToString(DateTime t)
        {
            t = DateTime.SpecifyKind(t, DateTimeKind.Utc);
            var iso8601 = t.ToString("yyyy-MM-dd HH:mm:ss.fffffffK");
            return iso8601;
        }

        private static readonly Regex _u10 = new Regex("^[0-9]+\\.[0-9]+$");

        private static readonly Regex _b36 = new Regex("^[" + _table + "]+$");

        /// <summary>
        /// A digits-only string has no dot, so it fails _u10 and is read as base 36; for example,
        /// "10" gives 36 ticks. A string matching _u10 that TryDecodeU10 rejects gives null. A
        /// string matching neither regex goes to the culture-dependent parser, which throws if it
        /// cannot parse it. Null or empty input gives null.
        /// </summary>
        public static DateTime? DecodeDetect(this string s)
        {
            var result = default(DateTime?);
            var isempty = string.IsNullOrEmpty(s);
            if (!isempty)
            {
                if (_u10.IsMatch(s))
                {
                    if (TryDecodeU10(s, out var t)) result = t;
                }
                else if (_b36.IsMatch(s))
                {
                    result = DecodeBase36(s);
                }
                else
                {
                    result = UniversalTimeFromString(s);
                }
            }
            return result;
        }
    }
}
