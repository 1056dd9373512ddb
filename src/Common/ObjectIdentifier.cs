using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// An ASN.1 object identifier such as 1.2.840.113549.1.1.1. Two identifiers are equal when
    /// their arcs are.
    /// </summary>
    public sealed class ObjectIdentifier : IEquatable<ObjectIdentifier>
    {
        private readonly ulong[] _arcs;

        /// <summary>
        /// Decodes the content octets of a BER OBJECT IDENTIFIER.
        /// </summary>
        public ObjectIdentifier(byte[] encoded)
        {
            var arcs = new List<ulong>();
            ulong v = 0;
            foreach (var b in encoded)
            {
                v = (v << 7) | (byte)(b & 0x7f);
                if ((b & 0x80) != 0)
                    continue;
                if (arcs.Count == 0)
                {
                    var first = Math.Min(v / 40, 2);
                    arcs.Add(first);
                    arcs.Add(v - first * 40);
                }
                else
                    arcs.Add(v);
                v = 0;
            }
            _arcs = arcs.ToArray();
        }

        private ObjectIdentifier(ulong[] arcs)
        {
            _arcs = arcs;
        }

        /// <summary>
        /// Parses the arcs of an identifier separated by dots or blanks.
        /// </summary>
        public static ObjectIdentifier Parse(string text)
        {
            var arcs = text.Split(new[] { '.', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ulong.Parse).ToArray();
            if (arcs.Length < 2)
                throw new FormatException("E2218-31: object identifier [" + text + "] has less than two arcs.");
            return new ObjectIdentifier(arcs);
        }

        /// <summary>
        /// The content octets of the identifier's BER encoding.
        /// </summary>
        public byte[] GetBytes()
        {
            var result = new List<byte>();
            var values = new[] { _arcs[0] * 40 + _arcs[1] }.Concat(_arcs.Skip(2));
            foreach (var arc in values)
            {
                var septets = new Stack<byte>();
                var v = arc;
                septets.Push((byte)(v & 0x7f));
                while ((v >>= 7) != 0)
                    septets.Push((byte)(0x80 | (v & 0x7f)));
                result.AddRange(septets);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Compares the dotted text of the identifier with the given text, ordinally.
        /// </summary>
        public int CompareTo(string text) => string.CompareOrdinal(ToString(), text);

        public override string ToString() => string.Join(".", _arcs);

        public bool Equals(ObjectIdentifier other) => !(other is null) && _arcs.SequenceEqual(other._arcs);

        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);

        public override int GetHashCode() => _arcs.Aggregate(17, (h, a) => h * 31 + a.GetHashCode());

        public static bool operator ==(ObjectIdentifier a, ObjectIdentifier b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ObjectIdentifier a, ObjectIdentifier b) => !(a == b);
    }
}
