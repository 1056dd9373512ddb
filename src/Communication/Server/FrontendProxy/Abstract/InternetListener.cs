using System.Net;

namespace Communication.Server.FrontendProxy.Abstract
{
    /// <summary>
    /// Defines an Internet listener using IP as back-end network.
    /// </summary>
    public abstract class InternetListener : Listener
    {
        public InternetListener(IProxyCallback parent, object receiver)
            : base(parent, receiver)
        {
        }

        public abstract IPEndPoint ReceiverEP { get; }

        /// <summary>
        /// Throws InvalidCastException if the destination set on the route is not an IPEndPoint.
        /// </summary>
        public virtual IPEndPoint DestinationEP { get { return (IPEndPoint)Destination; } }
    }
}
