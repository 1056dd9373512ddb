using QUASADEX;
using Common;
using Common.Logging;
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Parser;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Network.Results
{
    [HtmlConverter("NetworkToHtmlConverter")]
    public class NetworkCheckResult
    {
        public string RemoteAddress;        // The remote address of the URL as determined by the Checker (e.g. from UDP or TCP check)
        public ObjectState Status;          // Basically accessible or not.
        /// <summary>
        /// Read this only when Status shows failure; otherwise it may be null or stale.
        /// </summary>
        public object Error;                // Only valid if Status is Failed - could be just request terminated.
    }
}
