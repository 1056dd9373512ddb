/*
 * Replaces timestamps from year 2000 or earlier with default(DateTime); year 2000 itself is
 * dropped, year 2001 kept.
 */
using System;

namespace DRATAVEL.Converters
{
    internal static class DateTimeConverter
    {
        private const int YearMinimum = 2000;
        public static DateTime NormalizeTimestamp(this DateTime argument) => argument.Year > YearMinimum ? argument : default(DateTime);
    }
}
