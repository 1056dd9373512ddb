/*
 * Carries the services a function call needs as settable properties, plus the consensus node fixed
 * at construction and exposed as a plain object that the host managers cast back to
 * IConsensusNode.
 */
using System;

using DORLERIA.Streams.Abstract;

using DRATAVEL;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;

using String = System.String;

namespace BRIVOTEC.Consensus
{
	internal class NetworkCallContext: IFunctionCallContext
	{
		public IDRATAVELDA DA {get; set;}
		public ILocalStreamRepository LSR {get; set;}
		public IAuthorizationTicket Ticket {get; set;}
		public INotificationManager Notifications {get; set;}
		public Object HC {get; set;}
		public IWebDispatcher Dispatcher {get; set;}
		public ICubeRepositoryDispatcher DispatcherR {get; set;}

		public Object ConsensusNode
		{ get; }

		public NetworkCallContext(IConsensusNode node)
		{
			ConsensusNode = node;
		}
	}
}
