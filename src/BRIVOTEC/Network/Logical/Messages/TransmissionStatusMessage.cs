using System.Collections.Generic;

using BRIVOTEC.Network.Logical.Data;

namespace BRIVOTEC.Network.Logical.Messages
{
    /// <summary>
    /// Reports to the originator whether a message could be transmitted.
    /// </summary>
    public class TransmissionStatusMessage : Message
    {
        /// <summary>
        /// Message type identifier 257, fixed for this message kind.
        /// </summary>
        public const ushort TypeID = 257;

        public TransmissionStatusCode StatusCode;
        public string ReasonText;
        public long Session;
        /// <summary>
        /// The adapters that reported the status.
        /// </summary>
        public List<NetworkAddress> AdapterList;

        public TransmissionStatusMessage()
        {
        }

        public override string ToString() => base.ToString() + "[" + StatusCode + "]";
    }
}
