namespace Serialization.BER
{
    /// <summary>
    /// A tag as X.690 writes it; the name callers use where they build tags by hand.
    /// </summary>
    public class X690Tag : Tag
    {
        public X690Tag(TagClass cls, bool constructed, int number) : base(cls, constructed, number)
        {
        }
    }
}
