using System.Collections.Generic;

namespace BRIVOTEC.Network.Logical.Messages
{
    /// <summary>
    /// Network status request or response; its contents are the elements (such as service resolver
    /// elements) it carries.
    /// </summary>
    public class NetworkStatusMessage : Message
    {
        /// <summary>
        /// Message type identifier 256, fixed for this message kind.
        /// </summary>
        public const ushort TypeID = 256;

        public List<object> Contents;

        /// <summary>
        /// Text a ping carries; the reply echoes it.
        /// </summary>
        public string UserText;

        public NetworkStatusMessage()
        {
        }

        /// <summary>
        /// Adds the element to the contents and returns this message.
        /// </summary>
        public NetworkStatusMessage WithContent(object element)
        {
            Contents = Contents ?? new List<object>();
            Contents.Add(element);
            return this;
        }

        /// <summary>
        /// Adds each element to the contents and returns this message.
        /// </summary>
        public NetworkStatusMessage WithContents(IEnumerable<object> elements)
        {
            foreach (var element in elements)
                WithContent(element);
            return this;
        }

        /// <summary>
        /// Stamps the message with the next timestamp and returns it.
        /// </summary>
        public NetworkStatusMessage WithTimestamp()
        {
            Timestamp = BRIVOTEC.Security.TimestampFactory.GetNextTimestamp();
            return this;
        }
    }
}
