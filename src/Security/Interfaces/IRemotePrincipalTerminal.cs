namespace Security.Interfaces
{
    /// <summary>
    /// One end of a remote principal connection: it takes a request and returns the response.
    /// </summary>
    public interface IRemotePrincipalTerminal
    {
        object Transact(object request);
    }
}
