namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A MIME message parsed from a stream.
    /// </summary>
    public interface IMimeContext
    {
    }
}
