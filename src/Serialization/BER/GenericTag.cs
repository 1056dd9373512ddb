namespace Serialization.BER
{
    /// <summary>
    /// A tag by class and number alone, so that a primitive and a constructed encoding of the
    /// same tag compare equal.
    /// </summary>
    public struct GenericTag
    {
        public TagClass Class { get; }
        public int Number { get; }

        public GenericTag(TagClass cls, int number)
        {
            Class = cls;
            Number = number;
        }

        public static implicit operator GenericTag(Tag tag) => new GenericTag(tag.Class, tag.Number);

        public static bool operator ==(GenericTag a, GenericTag b) => a.Class == b.Class && a.Number == b.Number;

        public static bool operator !=(GenericTag a, GenericTag b) => !(a == b);

        public override bool Equals(object obj) => obj is GenericTag t && t == this;

        public override int GetHashCode() => ((int)Class << 29) ^ Number;

        public override string ToString() => $"[{Class} {Number}]";
    }
}
