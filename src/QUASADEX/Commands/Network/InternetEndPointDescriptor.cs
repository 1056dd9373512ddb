using Common; using Common.Logging; using System.Net;

using QUASADEX.Attributes;

namespace QUASADEX.Commands.Network
{
    [HtmlConverter("NetworkToHtmlConverter")]
    public abstract class InternetEndPointDescriptor : SerializableNetworkEndPointDescriptor
    {
        #region - - -  Serializated - - - -

        /// <summary>
        /// Tag 16 is also used by other descriptor types; tags only need to be unique within one
        /// type.
        /// </summary>
        [SerializationSyntax(16L)]
        public string AddressOrHost;  // This is a hostname or string address as provided by command.

        [SerializationSyntax(17L)]
        public int Port;

        #endregion
    }
}
