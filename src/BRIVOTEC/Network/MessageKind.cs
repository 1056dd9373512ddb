#region BRIVOTEC.Common/CubeNetMessages.cs
namespace BRIVOTEC.Network
{
    /// <summary>
    /// Codes are fixed numbers with gaps; values are not sequential and must not be renumbered,
    /// since each number is the kind's identity.
    /// </summary>
    public enum MessageKind
    {
        /// <summary>
        /// Zero is the default for an unassigned kind.
        /// </summary>
        Unspecified = 0,


        Insert = 1,

        Congregate = 2,

        Master = 5,

        Synchronize = 17,

        Quota = 18,

        Ping = 19,

        QUERY = 33,

        ATTACH = 34,

        RETAIN = 35,

        SUBSCRIBE = 48,

        NOTIFY = 49,

        MANIFEST = 50,


        StatusMessage = 81,

        CertificateMessage = 82,

        StorageMessage = 83,

        ReplicationMessage = 84,

        ClientAuthenticationMessage = 85,

        ClientStatus = 86,

        ControlInterface = 87,


        FailureMessage = 95,


        ManagementInformation = 129,

        /// <summary>
        /// Values from here exceed 255, so these kinds cannot be held in a single byte.
        /// </summary>
        NetworkStatus = 256,

        TransmissionStatus = 257,

        ServiceStatus = 258,

        AuthenticationMessage = 259,

        /// <summary>
        /// Names the network and client code use for the kinds above.
        /// </summary>
        Control = ControlInterface,

        DirectRequest = MANIFEST,

        AuthenticationRequest = AuthenticationMessage,

        Status = StatusMessage,

        Certificate = CertificateMessage,

        Failure = FailureMessage,

        Attach = ATTACH,

        Query = QUERY,

        Sync = Synchronize,

        Subscribe = SUBSCRIBE,

        Notice = NOTIFY,

        Retention = RETAIN,

        Manifest = MANIFEST,

        Storage = StorageMessage,

        Replication = ReplicationMessage,

        Authentication = ClientAuthenticationMessage,

        /// <summary>
        /// Relay kinds of the consensus node's session host (the stream session requests it
        /// answers) and repository dispatcher, numbered after the other relay kinds.
        /// </summary>
        Session = 88,

        Stream = Session,

        Repository = 89,
    }
}
#endregion
