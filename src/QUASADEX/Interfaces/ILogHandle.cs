namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A handle to a log that messages are written to.
    /// </summary>
    public interface ILogHandle
    {
    }
}
