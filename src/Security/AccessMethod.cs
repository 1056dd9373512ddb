namespace Security
{
    /// <summary>
    /// The kind of access a principal is granted: reading or writing.
    /// </summary>
    public enum AccessMethod
    {
        Read,
        Write
    }
}
