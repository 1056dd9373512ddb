using System.IO;

namespace Serialization.BER
{
    /// <summary>
    /// An X.690 identifier: class, constructed bit and number. Tags are equal by value, so they
    /// serve as dictionary keys and compare with == and !=.
    /// </summary>
    public class Tag
    {
        /// <summary>
        /// Reported by BERReader at the end of each child list; it is the end-of-contents
        /// identifier (universal 0, primitive).
        /// </summary>
        public static readonly Tag EndTag = new Tag(TagClass.UNIVERSAL, false, 0);

        public TagClass Class { get; }
        public bool IsConstructed { get; }
        public int Number { get; }

        public Tag(TagClass cls, bool constructed, int number)
        {
            Class = cls;
            IsConstructed = constructed;
            Number = number;
        }

        public bool IsEndTag => this == EndTag;

        /// <summary>
        /// Numbers up to 30 fit the identifier octet; larger ones follow 0x1F in base-128 octets.
        /// </summary>
        public int EncodedLength
        {
            get
            {
                if (Number < 0x1F) return 1;
                int octets = 1;
                for (int n = Number; n > 0; n >>= 7) octets++;
                return octets;
            }
        }

        public void WriteTo(Stream s)
        {
            int first = ((int)Class << 6) | (IsConstructed ? 0x20 : 0);
            if (Number < 0x1F)
            {
                s.WriteByte((byte)(first | Number));
                return;
            }
            s.WriteByte((byte)(first | 0x1F));
            for (int i = EncodedLength - 2; 0 <= i; i--)
            {
                s.WriteByte((byte)(((Number >> (7 * i)) & 0x7F) | (i == 0 ? 0 : 0x80)));
            }
        }

        public override bool Equals(object obj)
        {
            return obj is Tag t && t.Class == Class && t.IsConstructed == IsConstructed && t.Number == Number;
        }

        public override int GetHashCode() => ((int)Class << 29) ^ (IsConstructed ? 1 << 28 : 0) ^ Number;

        public static bool operator ==(Tag a, Tag b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

        public static bool operator !=(Tag a, Tag b) => !(a == b);

        public override string ToString() => $"[{Class} {Number}{(IsConstructed ? " C" : "")}]";
    }
}
