/*
 * Defines the handler delegate and argument object for an event that requests a contingent access
 * ticket by name. Every member is a public mutable field, including a callback that receives the
 * ticket or an exception.
 */
using BRIVOTEC.Security;
using Common;
using System;

namespace BRIVOTEC.Consensus.Client.Events
	{
	public delegate void ContingentTicketEventHandler(object sender,ContingentTicketEventArgs args);

	public class ContingentTicketEventArgs: EventArgs
		{
		public string							ContingentName;

		public IClientSecurityContext			Security;
		
		public IContingentAccessTicket			Ticket;
		
		public Action<IContingentAccessTicket, Exception>	CompletionCallback;
		
		public bool IsPending;
		}
	}
