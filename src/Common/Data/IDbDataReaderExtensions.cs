/*
 * Reads typed column values by ordinal from an IDataReader, with one shared rule for SQL NULL. A
 * required column throws ArgumentException, while an optional one yields null, the default or the
 * given fallback. Binary values are copied chunk by chunk into memory, and the DateTime readers
 * mark their results as UTC.
 */
using System;
using System.Data;
using System.IO;

namespace Common.Data;

public static class IDbDataReaderExtensions
{
    public static MemoryStream ReadStream(this IDataReader reader, int i)
    {
        var stream = new MemoryStream();
        byte[] buffer = new byte[4096];

        for (; ; ) {
            // The offset passed to GetBytes is the number of bytes already copied, so each pass
            // continues where the last one stopped, and a read of 0 bytes ends the loop. A
            // 10,000-byte value takes reads of 4096, 4096 and 1808 bytes, then one more read that
            // returns 0.
            long n = reader.GetBytes(i, stream.Length, buffer, 0, buffer.Length);

            if (n > 0L)
                stream.Write(buffer, 0, (int)n);
            else
                break;
        }

        // Rewinding lets the caller read the stream from its start.
        stream.Position = 0;

        return stream;
    }

    public static byte[] ReadBinary(this IDataReader reader, int i, bool optional = false)
    {
        byte[]? value;

        if (reader.IsDBNull(i)) {
            if (!optional)
                throw new ArgumentException($"E4272-02: column {i} value required.");

            value = null;
        }
        else {
            using (var stream = IDbDataReaderExtensions.ReadStream(reader, i))
                value = stream.ToArray();
        }

        return value;
    }

    public static DateTime ReadDateTimeUTC(this IDataReader reader, int i, bool optional = false)
    {
        DateTime value;

        if (!reader.IsDBNull(i))
            value = new DateTime(reader.GetInt64(i), DateTimeKind.Utc);
        else {
            if (!optional)
                throw new ArgumentException($"E4689-04: column {i} value required.");

            // An optional NULL yields the default DateTime, the same value AddDateTimeParameter
            // writes as NULL.
            value = default;
        }

        return value;
    }

    public static DateTime ReadDateTime(this IDataReader reader, int i, bool optional = false)
    {
        DateTime value;

        if (!reader.IsDBNull(i)) {
            value = reader.GetDateTime(i);
            // Rebuilding from Ticks keeps the clock time and only relabels the Kind as UTC; no
            // time-zone conversion takes place.
            value = new DateTime(value.Ticks, DateTimeKind.Utc);
        }
        else {
            if (!optional)
                throw new ArgumentException($"E4689-05: column {i} value required.");

            value = default;
        }

        return value;
    }

    public static string ReadString(this IDataReader reader, int column, bool optional = false, string defaultvalue = null)
    {
        string value;

        if (reader.IsDBNull(column)) {
            // Only NULL triggers defaultvalue; a non-NULL value is returned as read, even an empty
            // string.
            if (optional)
                value = defaultvalue;
            else
                throw new ArgumentException($"E2716-02: column {column} value required.");
        }
        else
            value = reader.GetString(column);

        return value;
    }

    public static int ReadInt32(this IDataReader reader, int column, bool optional = false, int defaultvalue = 0)
    {
        int value;

        if (reader.IsDBNull(column)) {
            if (optional)
                value = defaultvalue;
            else
                throw new ArgumentException($"E2755-02: column {column} value required.");
        }
        else
            value = reader.GetInt32(column);

        return value;
    }

    public static long ReadInt64(this IDataReader reader, int column, bool optional = false, long defaultvalue = 0L)
    {
        long value;

        if (reader.IsDBNull(column)) {
            if (optional)
                value = defaultvalue;
            else
                throw new ArgumentException($"E4265-10: column {column} value required.");
        }
        else
            value = reader.GetInt64(column);

        return value;
    }

    public static decimal ReadDecimal(this IDataReader reader, int column, bool optional = false, decimal defaultvalue = 0.0M)
    {
        decimal value;

        if (reader.IsDBNull(column)) {
            if (optional)
                value = defaultvalue;
            else
                throw new ArgumentException($"E3794-10: column {column} value required.");
        }
        else
            value = reader.GetDecimal(column);

        return value;
    }
}
