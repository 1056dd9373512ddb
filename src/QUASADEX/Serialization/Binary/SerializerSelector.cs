/*
 * Chooses the ValueSerializer for a value, either by its .NET type on write or by the syntax id
 * read from the stream. Fixed types come from two tables built once in the static constructor, and
 * both tables share one serializer instance per entry. Enums and object sequences get a new
 * serializer built for the concrete type on each call. A null result means there is no typed
 * serializer and the caller must fall back.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Values;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization.Binary
{
    class SerializerSelector
    {
        class Entry
        {
            public Type T;
            public ValueSerializer S;
            public SyntaxIdentifier ID;
        }

        static private List<Entry> _entries;
        static private Dictionary<Type, ValueSerializer> _t2s;
        static private Dictionary<SyntaxIdentifier, ValueSerializer> _id2s;

        /// <summary>
        /// Dictionary.Add throws on a duplicate type or id, which would fail the static
        /// constructor.
        /// </summary>
        static private void AddEntry(Type t, ValueSerializer s, SyntaxIdentifier id)
        {
            _entries.Add(new Entry { T = t, S = s, ID = id });
            _t2s.Add(t, s);
            _id2s.Add(id, s);
        }

        static SerializerSelector()
        {
            _entries = new List<Entry>();
            _t2s = new Dictionary<Type, ValueSerializer>();
            _id2s = new Dictionary<SyntaxIdentifier, ValueSerializer>();

            AddEntry(typeof(bool), new BooleanSerializer(), SyntaxIdentifier.Boolean);
            AddEntry(typeof(string), new StringSerializer(), SyntaxIdentifier.String);
            AddEntry(typeof(int), new IntegerSerializer(), SyntaxIdentifier.Integer);
            AddEntry(typeof(long), new Integer64Serializer(), SyntaxIdentifier.Integer64);
            AddEntry(typeof(byte[]), new ByteArraySerializer(), SyntaxIdentifier.ByteArray);
            AddEntry(typeof(DateTime), new DateTimeSerializer(), SyntaxIdentifier.DateTime);
            AddEntry(typeof(Guid), new GuidSerializer(), SyntaxIdentifier.Guid);
            AddEntry(typeof(double), new DoubleSerializer(), SyntaxIdentifier.Double);
            AddEntry(typeof(int[]), new Int32ArraySerializer(), SyntaxIdentifier.Int32Array);
            AddEntry(typeof(decimal), new DecimalSerializer(), SyntaxIdentifier.Decimal);
        }

        public ValueSerializer GetSerializer(Type type)
        {
            ValueSerializer serializer;

            // Covariance makes string[] and List<string> match here, but not int[] or byte[],
            // because value-type arrays are not IEnumerable<object>; those reach the table below.
            // A string is IEnumerable<char>, so it also goes to the table.
            if (typeof(System.Collections.Generic.IEnumerable<Object>).IsAssignableFrom(type))
            {
                serializer = new ObjectArraySerializer(type);
            }
            else if (type.IsEnum)
            {
                serializer = new EnumSerializer(type);
            }
            else
            {
                _t2s.TryGetValue(type, out serializer);
            }

            return serializer;
        }

        public ValueSerializer GetSerializer(SyntaxIdentifier id, Type type = null)
        {
            ValueSerializer serializer = null;

            // ObjectArray and Enumeration ids need the target type to build their serializer;
            // without a type they fall through to the table lookup.
            if (null != type)
            {
                if (id == SyntaxIdentifier.ObjectArray)
                {
                    serializer = new ObjectArraySerializer(type);
                }
                else if (id == SyntaxIdentifier.Enumeration)
                {
                    serializer = new EnumSerializer(type);
                }
            }

            if (serializer == null)
            {
                _id2s.TryGetValue(id, out serializer);
            }

            return serializer;
        }
    }
}
