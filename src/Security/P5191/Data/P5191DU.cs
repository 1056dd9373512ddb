/*
 * Message unit pairing a MessageType tag with public-key bytes and content bytes.
 */
namespace Security.P5191.Data
{
    internal class P5191DU
    {
        public MessageType TypeID;
        public byte[] pubkey;
        public byte[] content;
    }

    internal enum MessageType
    {
        /// <summary>
        /// Being first, this has value 0, so an unset TypeID reads as Unspecified.
        /// </summary>
        Unspecified,
        Commitment,
        Challenge,
        Response,
        Ticket
    }
}
