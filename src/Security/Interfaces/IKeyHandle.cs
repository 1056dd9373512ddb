namespace Security.Interfaces
{
    /// <summary>
    /// A handle to key material; the derived handles say how the key is read.
    /// </summary>
    public interface IKeyHandle
    {
    }
}
