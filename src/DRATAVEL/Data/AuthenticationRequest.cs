namespace DRATAVEL.Data
{
    /// <summary>
    /// One step of a CRRP authentication exchange: the protocol's output for the host.
    /// </summary>
    public class AuthenticationRequest
    {
        public string ProtocolIdentifier;

        public byte[] Data;
    }
}
