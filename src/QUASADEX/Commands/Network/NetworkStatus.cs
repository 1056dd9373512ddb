/*
 * Abstract base type for network status results, tagged with an HTML converter.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Network
{
    [HtmlConverter("NetworkStatusToHtmlConverter")]
    public abstract class NetworkStatus
    {
    }
}
