/*
 * Writes records as a tag followed by their public fields, and collects strings and 32-byte
 * digests into two side tables that callers refer to by index. TranslateString and TranslateDigest
 * hand out indices in first-seen order and append each new value to an in-memory buffer.
 * WriteTables then writes those buffers as the 0x01 and 0x02 table records that the deserializer
 * recognizes, so it must run after every translation it needs to cover.
 */
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Serialization.NBCompact
{
    public class NBCompactSerializer
    {
        private readonly Stream _s;
        private readonly MemoryStream _digests;
        private readonly MemoryStream _names;
        private readonly Dictionary<byte[], int> _dmap;
        private readonly Dictionary<string, int> _smap;

        public NBCompactSerializer(Stream s)
        {
            _s = s;
            _digests = new MemoryStream();
            _names = new MemoryStream();
            _dmap = new Dictionary<byte[], int>(new ByteArrayComparer());
            _smap = new Dictionary<string, int>();
        }

        public void WriteRecord(NBCompactRecord record)
        {
            _s.WriteVarInteger(record.Tag);

            foreach (var field in record.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                WriteField(record, field);
        }

        public int TranslateString(string value)
        {
            if (!_smap.TryGetValue(value, out var index))
            {
                // Indices follow insertion order: translating "a", "b", then "a" again returns 0,
                // 1, 0 and stores two strings, matching the reader's list positions.
                index = _smap.Count;
                _smap.Add(value, index);
                _names.WriteString(value);
            }

            return index;
        }

        public int TranslateDigest(byte[] digest)
        {
            // The reader slices the digest table in fixed 32-byte steps, so a digest of any other
            // length would shift every later index.
            if (digest.Length != 32)
                throw new ArgumentException($"[{this}] digest size mismatch.");

            if (!_dmap.TryGetValue(digest, out var index))
            {
                index = _dmap.Count;
                _dmap.Add(digest, index);
                _digests.Write(digest);
            }

            return index;
        }

        public void WriteTables()
        {
            WriteRecord(new NBCompactDigestTable() { Data = _digests.ToArray() });
            WriteRecord(new NBCompactStringTable() { Data = _names.ToArray() });
        }

        private void WriteField(NBCompactRecord record, FieldInfo field)
        {
            Type type = field.FieldType;
            var value = field.GetValue(record);

            // Nulls are refused because none of the per-type encodings below has a marker for an
            // absent value.
            if (value == null)
                throw new ArgumentException($"E2048-14: RALRITIA compact serializer does not support null-values, field {field.Name.SQLIDQuote()} in {field.DeclaringType.Name.SQLIDQuote()}.");

            if (type == typeof(int))
                _s.WriteVarInteger((int)value);
            else if (type == typeof(long))
                _s.WriteVarInteger((long)value);
            else if (type == typeof(string))
                _s.WriteString((string)value);
            else if (type == typeof(byte[]))
                _s.WriteVarBuffer((byte[])value);
            else
                throw new NotSupportedException($"E2292-12: RALRITIA compact serializer does not support [{type.Name}].");
        }
    }
}
