/*
 * Defines the handler delegate and argument object for an event that asks for an access token for
 * one network address. The arguments carry the security context and ticket, a settable token, a
 * pending flag and a completion callback that takes the token or an exception. Only code in this
 * assembly can construct them.
 */
using BRIVOTEC.Security;
using Common;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Client.Events
	{
	public delegate void AccessTokenEventHandler(object sender,AccessTokenEventArgs args);

	public class AccessTokenEventArgs: EventArgs
		{
		public NetworkAddress Address {get;}

		public IClientSecurityContext Security;

		public IContingentAccessTicket Ticket {get;}

		public Action<byte[],Exception> CompletionCallback;

		public byte[] Token {get;set;}

		public bool IsPending;

		internal AccessTokenEventArgs(IClientSecurityContext security,IContingentAccessTicket ticket,NetworkAddress address)
			{
			Address				= address;
			Security			= security;
			Ticket				= ticket;
			}
		}
	}
