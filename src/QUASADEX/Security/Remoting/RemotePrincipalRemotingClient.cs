namespace QUASADEX.Security.Remoting
{
    using QUASADEX.Security.Abstract;
    using global::Security.Interfaces;
    using global::Security.Principals;

    /// <summary>
    /// Instances of this type can only be a client because a principal cannot become a host.
    /// </summary>
    internal class RemotePrincipalRemotingClient : SecurityRemotingClient
    {
        /// <summary>
        /// Gets the parent service.
        /// </summary>
        protected IRemotePrincipalToRemoting Parent { get; }

        /// <summary>
        /// The initializing constructor.
        /// </summary>
        /// <param name="parent">
        /// The remote principal parent that provides security remoting capabilities to this instance.
        /// </param>
        public RemotePrincipalRemotingClient(IRemotePrincipalToRemoting parent, ISecurityStreamProtection protection)
            : base(parent, protection)
        {
            Parent = parent;
        }

        /// <summary>
        /// Transmits a remote request.
        /// </summary>
        /// <param name="request">
        /// The serialized request.
        /// </param>
        /// <returns>
        /// Returns the serialized response.
        /// </returns>
        public override object Transact(object request)
        {
            // Reports the request before sending and the response after, so the parent sees both
            // directions even when the base call throws only after the first report.
            Parent.ReportIO(false, request);
            object response = base.Transact(request);
            Parent.ReportIO(true, response);
            return response;
        }
    }
}
