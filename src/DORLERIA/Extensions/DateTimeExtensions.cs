/*
 * Encodes DateTime values as text with Common.DateTimeEncoding.EncodeU10; the nullable overload
 * delegates when a value exists and returns "(null)" otherwise.
 */
using Common;
using System;

namespace DORLERIA.Extensions
{
    public static class DateTimeExtensions
    {
        public static string Encode(this DateTime t)
        {
            return Common.DateTimeEncoding.EncodeU10(t);
        }

        public static string Encode(this DateTime? t)
        {
            if (t.HasValue)
            {
                return t.Value.Encode();
            }
            else
            {
                return "(null)";
            }
        }
    }
}
