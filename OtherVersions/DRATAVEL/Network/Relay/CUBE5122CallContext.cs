/*
 * Call context passed to request dispatch for one relay request: it pairs the dispatcher with the
 * caller's authorization ticket, exposes the dispatcher's stream repository and notifications, and
 * has no host context.
 */
using BRIVOTEC.Components;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Utilities;

using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;

namespace DRATAVEL.Network.Relay
{
    internal class CUBE5122CallContext : IFunctionCallContext
    {
        /// <summary>
        /// Each read asks the dispatcher again for an accessor bound to this ticket.
        /// </summary>
        public IDRATAVELDA DatabaseAccessor => Dispatcher.GetDatabaseAccessor(Ticket);
        public IWebDispatcher Dispatcher { get; }
        public DORLERIA.Streams.Abstract.ILocalStreamRepository LocalStreamRepository => Dispatcher.LSR;
        public IAuthorizationTicket Ticket { get; }
        public INotificationManager Notifications => Dispatcher.Notifications;
        public object HostContext => null;

        public CUBE5122CallContext(IWebDispatcher dispatcher, IAuthorizationTicket ticket)
        {
            Dispatcher = dispatcher;
            Ticket = ticket;
        }
    }
}
