/*
 * Call context that pairs a web dispatcher with an optional authorization ticket. The database
 * accessor is fetched from the dispatcher with that ticket on each access, LSR and Notifications
 * are forwarded, and HC and ConsensusNode are always null.
 */
using DORLERIA.Streams.Abstract;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;

namespace DRATAVEL.Network.Relay
{
	class CUBE5122CallContext : IFunctionCallContext
	{
		public CUBE5122CallContext(IWebDispatcher dispatcher, IAuthorizationTicket ticket = null)
		{
			Dispatcher = dispatcher;
			Ticket = ticket;
			return;
		}

		public IDRATAVELDA DA => Dispatcher.GetDatabaseAccessor(Ticket);

		public IWebDispatcher Dispatcher { get; }

		public ILocalStreamRepository LSR => Dispatcher.LSR;

		public IAuthorizationTicket Ticket { get; }

		public INotificationManager Notifications => Dispatcher.Notifications;

		public object HC => null;

		public object ConsensusNode => null;

		public ICubeRepositoryDispatcher DispatcherR => Dispatcher;
	}
}
