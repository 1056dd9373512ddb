/*
 * Reads a stream of tagged records back into objects. Each entry starts with a variable-length
 * integer id: ids 0x01 and 0x02 carry the digest and string tables, and any other id is looked up
 * in the supplied type map to build a record. Load consumes the whole stream and returns every
 * record, while Read returns one record per call after taking in any table entries that come
 * before it. Table contents are appended to shared lists that TranslateDigest and TranslateString
 * index into, so an index resolves only after its table entry has been consumed.
 */
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Serialization.NBCompact
{
    public class NBCompactDeserializer
    {
        private readonly List<byte[]> _dmap;
        private readonly List<string> _smap;
        private readonly IReadOnlyDictionary<long, Type> _typemap;
        /// <summary>
        /// The list keeps its contents between calls, and Load returns this same list, so a second
        /// Load appends to the records of the first.
        /// </summary>
        private readonly List<object> _records;
        private Stream _input;

        private Stream Input { get => _input; }

        public NBCompactDeserializer(IReadOnlyDictionary<long, Type> typemap, Stream input)
        {
            _dmap = new List<byte[]>();
            _smap = new List<string>();
            _typemap = typemap;
            _records = new List<object>();
            _input = input;
        }

        public object Read()
        {
            if (Input.Position < Input.Length)
                return LoadCurrent();

            return null;
        }

        public IEnumerable<object> Load()
        {
            while (Input.Position < Input.Length)
            {
                var current = Input.ReadVarInteger();

                switch (current)
                {
                    // Table ids are checked before the type map, so a record type registered with
                    // tag 0x01 or 0x02 is never built through LoadRecord.
                    case 0x01: LoadDigestTable(); break;
                    case 0x02: LoadStringTable(); break;
                    default:
                        if (_typemap.TryGetValue(current, out var type))
                            _records.Add(LoadRecord(type));
                        else
                            throw new ArgumentException($"Error E2049-03: unexpected syntax-identifier 0x{current:X}, content malformed.");
                        break;
                }
            }

            return _records;
        }

        public byte[] TranslateDigest(int index)
        {
            return _dmap[index];
        }

        public string TranslateString(int index)
        {
            return _smap[index];
        }

        private object LoadCurrent()
        {
            while (true)
            {
                var current = Input.ReadVarInteger();

                switch (current)
                {
                    case 0x01: LoadDigestTable(); break;
                    case 0x02: LoadStringTable(); break;
                    default:
                        if (_typemap.TryGetValue(current, out var type))
                            return LoadRecord(type);

                        throw new ArgumentException($"E2049-04: RALRITIA: unexpected syntax-identifier 0x{current:X}, content malformed.");
                }
            }
        }

        private object LoadRecord(Type type)
        {
            var record = Activator.CreateInstance(type);

            // Fields are read in the order GetFields reports them, and this must match the order
            // in which the serializer wrote them for the same type.
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                ReadField(record, field);

            return record;
        }

        private void ReadField(object r, FieldInfo field)
        {
            Type type = field.FieldType;
            object value;

            if (type == typeof(int))
                value = (int)Input.ReadVarInteger();
            else if (type == typeof(long))
                value = Input.ReadVarInteger();
            else if (type == typeof(byte[]))
                value = Input.ReadVarBuffer();
            else if (type == typeof(string))
                value = Input.ReadString();
            else
                throw new NotSupportedException($"Error E2049-05: field type {type.Name.SQLIDQuote()} is not supported.");

            field.SetValue(r, value);
        }

        private void LoadStringTable()
        {
            var ms = new MemoryStream(Input.ReadVarBuffer());
            while (ms.Position < ms.Length)
                _smap.Add(ms.ReadString());
        }

        private void LoadDigestTable()
        {
            var ms = new MemoryStream(Input.ReadVarBuffer());

            // Each digest is a fixed 32 bytes with no separators, so a 96-byte table yields
            // indices 0, 1 and 2.
            for (long i = 0, l = ms.Length; i < l; i += 32)
                _dmap.Add(ms.ReadBuffer(32));
        }
    }
}
