namespace Serialization.BER
{
    /// <summary>
    /// What a TLV parser met: the start of a constructed element, a primitive value, or the end
    /// of a constructed element.
    /// </summary>
    public enum TLVParseEvent
    {
        ENTER,
        VALUE,
        LEAVE,
    }
}
