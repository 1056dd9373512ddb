using System;

using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;

namespace BRIVOTEC.Network
{
    /// <summary>
    /// Represents the base network message.
    /// </summary>
    public abstract class Message
    {
        /// <summary>
        /// The sender's network address.
        /// </summary>
        public NetworkAddress Sender;

        /// <summary>
        /// The recipient's network address.
        /// </summary>
        public NetworkAddress Recipient;

        /// <summary>
        /// The timestamp.
        /// </summary>
        public DateTime Timestamp;

        /// <summary>
        /// The request's timestamp.
        /// </summary>
        public DateTime RequestTimestamp;

        /// <summary>
        /// The hop count.
        /// </summary>
        public int Hop;

        /// <summary>
        /// The authentication data.
        /// </summary>
        public byte[] AuthenticationData;

        /// <summary>
        /// Gets a value indicating this message is request.
        /// </summary>
        public bool IsRequest => default == RequestTimestamp;

        /// <summary>
        /// Gets a value indicating this message is response.
        /// </summary>
        public bool IsResponse => !IsRequest;

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>A string that represents this instance.</returns>
        public override string ToString() => GetType().Name + "(" + Sender.ToPrintableString().PadRight(16) + "," + Recipient.ToPrintableString().PadRight(16) + ")";
    }
}
