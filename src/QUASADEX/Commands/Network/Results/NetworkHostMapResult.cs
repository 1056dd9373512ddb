
/*
 * Holds one host name paired with an address, as listed by the host map collection.
 */
namespace QUASADEX.Commands.Network.Results
{
    public class NetworkHostMapResult
    {
        public string HostName;
        public string Address;
    }
}
