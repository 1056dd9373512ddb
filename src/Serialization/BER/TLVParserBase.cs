namespace Serialization.BER
{
    /// <summary>
    /// Pull parser over tag-length-value input: each Read moves to the next event, with Tag and,
    /// for a VALUE, the Value bytes.
    /// </summary>
    public abstract class TLVParserBase
    {
        public byte[] Input { get; set; }

        public TLVParseEvent Event { get; protected set; }
        public Tag Tag { get; protected set; }
        public byte[] Value { get; protected set; }

        /// <summary>
        /// Returns false when the input is used up.
        /// </summary>
        public abstract bool Read();
    }
}
