using BRIVOTEC.Network.Logical.Data;

namespace BRIVOTEC.Network.Logical.Messages
{
    /// <summary>
    /// Reports to the originator whether the service could handle a request.
    /// </summary>
    public class ServiceStatusMessage : Message
    {
        /// <summary>
        /// Message type identifier 258, fixed for this message kind.
        /// </summary>
        public const ushort TypeID = 258;

        public ServiceStatusCode StatusCode;
        public string ErrorMessage;

        public ServiceStatusMessage()
        {
        }

        public override string ToString() => base.ToString() + "[" + StatusCode + "]";
    }
}
