namespace Cube.Interface.Network
{
    /// <summary>
    /// In messages to a storage node (acquire, application, authenticate) authenticates the client to
    /// the storage member.
    /// </summary>
    public class AuthorizationTicket
    {
        #region Properties

        /// <summary>
        /// Gets a storage member encrypted content key (enveloped symmetric key).
        /// </summary>
        public byte[] TicketKey { get; set; }

        /// <summary>
        /// Gets a client ticket (authorization ticket) encrypted by the above symmetric key.
        /// </summary>
        public byte[] Content { get; set; }

        #endregion
    }
}
