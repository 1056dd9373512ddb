namespace BRIVOTEC.Network.Logical.Logbooks
{
    /// <summary>
    /// The authentication data a CUBE.NET message carries: the session it belongs to and its
    /// sequence number in that session.
    /// </summary>
    public class AuthenticationData
    {
        public byte[] SessionIdentifier;
        public long SequenceNumber;
    }
}
