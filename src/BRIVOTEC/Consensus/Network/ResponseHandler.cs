using System.Collections.Generic;

using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Network
{
    /// <summary>
    /// Handles the response to a request the node sent and returns the messages to send next.
    /// </summary>
    public delegate IEnumerable<Message> ResponseHandler(Message response);
}
