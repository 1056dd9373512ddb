namespace Security.Interfaces.Principals
{
    /// <summary>
    /// The host of a remote principal: Open gives the handle for the requested name and the
    /// principal's certificate.
    /// </summary>
    public interface IRemotePrincipalHost
    {
        string Open(string requestedname, out byte[] certdata);
    }
}
