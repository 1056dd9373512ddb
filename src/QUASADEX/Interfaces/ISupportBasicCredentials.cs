namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A service specifier whose service supports basic credentials.
    /// </summary>
    public interface ISupportBasicCredentials
    {
    }
}
