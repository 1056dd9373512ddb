namespace Common
{
    /// <summary>
    /// Text alignment of a record view column.
    /// </summary>
    public enum MIColumnAlignment
    {
        Left,
        Center,
        Right
    }
}
