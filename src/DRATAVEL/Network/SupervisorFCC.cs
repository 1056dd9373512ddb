/*
 * Function call context built from settable properties for calls with no web connection: HC is
 * always null, and DispatcherR returns the same object as Dispatcher, so both dispatcher views
 * always agree.
 */
namespace DRATAVEL.Network
{
    using DORLERIA.Streams.Abstract;
    using DRATAVEL.Security;

    internal class SupervisorFCC : Abstract.IFunctionCallContext
    {
        public IDRATAVELDA DA
        {
            get;
            set;
        }

        public ILocalStreamRepository LSR
        {
            get;
            set;
        }

        public IAuthorizationTicket Ticket
        {
            get;
            set;
        }

        public INotificationManager Notifications
        {
            get;
            set;
        }

        public object HC => null;

        public Abstract.IWebDispatcher Dispatcher
        {
            get;
            set;
        }

        public Abstract.ICubeRepositoryDispatcher DispatcherR => this.Dispatcher;

        public object ConsensusNode
        {
            get;
            set;
        }
    }
}
