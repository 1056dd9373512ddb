namespace DRATAVEL.Network
{
    using System;
    using DRATAVEL.Network.Abstract;
    using DRATAVEL.Security;
    using Communication.Interfaces.HTTP;
    using System.Web;

    /// <summary>
    /// Per-request state passed to web tasks; Ticket is assigned later by WebTaskFactory.Create,
    /// not in the constructor.
    /// </summary>
    public class WebCallContext
    {
        /// <summary>
        /// Optional extra data to be supplied to service.
        /// </summary>
        public object ExtraData
        {
            get;
        }

        /// <summary>
        /// The web context dispatcher.
        /// </summary>
        public IWebDispatcher Dispatcher
        {
            get;
        }

        /// <summary>
        /// The accessing HTTP context.
        /// </summary>
        public HttpContextBase HttpContext
        {
            get;
        }

        /// <summary>
        /// Gets the request callback.
        /// </summary>
        public AsyncCallback Callback
        {
            get;
        }

        /// <summary>
        /// Gets or sets the request authorization ticket.
        /// </summary>
        public IAuthorizationTicket Ticket
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a CUBE web call context.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        /// <param name="dispatcher">The web request dispatcher.</param>
        /// <param name="cb">The call-back function.</param>
        /// <param name="extraData">The extra data.</param>
        public WebCallContext(HttpContextBase context, IWebDispatcher dispatcher, AsyncCallback cb, object extraData)
        {
            this.HttpContext = context;
            this.Dispatcher = dispatcher;
            this.ExtraData = extraData;
            this.Callback = cb;
        }
    }
}
