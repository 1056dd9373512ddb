namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An authentication handle that authenticates by a handshake.
    /// </summary>
    public interface IHandshakeAuthenticationHandle
    {
    }
}
