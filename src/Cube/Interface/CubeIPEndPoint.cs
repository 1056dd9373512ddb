using System.Net;

namespace Cube.Interface
{
    /// <summary>
    /// Augments .NET IPEndPoint representation with Cube Access Application Protocol (AAP) level, denoting
    /// the BSD Datagram application level apparent to bound endpoint.
    /// </summary>
    public class CubeIPEndPoint : IPEndPoint
    {
        /// <summary>
        /// The AAP string is stored as given and can be null.
        /// </summary>
        public CubeIPEndPoint(IPAddress address, int port, string aap) : base(address, port)
        {
            AAP = aap;
        }

        /// <summary>
        /// Identifies Cube Access Application Protocol (AAP) bound to this BSD Port.
        /// </summary>
        public readonly string AAP;
    }
}
