/*
 * Sends queries over UDP and turns the asynchronous socket callbacks back into machine events. A
 * SendRequestEvent is given a transaction ID, serialized and sent. The send callback starts a
 * receive, the receive callback queues a ReceiveResponseEvent, and that event's handler checks the
 * ID and completes the transaction. A timer armed for each send raises an IoTimeoutEvent, which
 * becomes an ErrorEvent. Errors go to OnTransferError and, unless it takes over, complete the
 * transaction. Finished exchanges pass through CleanupRequest, which cancels the timer and
 * disposes the socket.
 */
namespace Communication.Client.DNS.Implementation.Resolver
{
	using System;
  	using System.Net.Sockets;
  	using System.Security.Cryptography;
  	using Common;
  	using Communication.Client.DNS.Exceptions;
  	using Communication.Interfaces.DNS;

  	// ---------------------------------------------------------------------------
  	public abstract class DnsResolver04Network : DnsResolver02Cache
  	{

  		private class SendCompleteEvent : DnsResolverEvent
  		{

  		}
  		private class IoTimeoutEvent : DnsResolverEvent
  		{
  			public readonly DnsResolverEvent Previous;

  			public IoTimeoutEvent(DnsResolverEvent previous)
  			{
  				Previous = previous;
  			}
  		}

  		/// -------------------------------------------------------------------
  		/// <summary>
  		/// Initializes instances of the <see cref="DnsResolver04Network"/>
  		/// class.
  		/// </summary>
  		public DnsResolver04Network()
  		{
  			AddHandler<SendRequestEvent>(ProcessSendRequest);
  			AddHandler<ReceiveResponseEvent>(ProcessReceiveResponse);
  			AddHandler<IoTimeoutEvent>(ProcessReceiveTimeout);
  			AddHandler<ErrorEvent>(ProcessError);
  		}
  		private void ProcessSendRequest(SendRequestEvent e)
  		{
  			try
  			{
  				// Zero means no ID has been assigned yet, so a requeued transaction keeps the ID
  				// it already has.
  				if (e.Trigger.Request.TransactionID == 0)
  				{
  					e.Trigger.Request.TransactionID = NewTransactionID();
  				}
  				e.EncodedRequest = Serializer.SerializeMessage(e.Trigger.Request);
  				OnSend(e);
  			}
  			catch (Exception x)
  			{
  				QueueEvent(new ErrorEvent(x, e));
  			}
  		}

  		private void ProcessReceiveResponse(ReceiveResponseEvent e)
  		{
  			Exception error = null;

  			try
  			{
  				// A message that is not a response fails this cast and becomes the error passed to
  				// Complete.
  				var response = (DnsResponse)Serializer.DeserializeMessage(e.EncodedResponse);
  				if (response.TransactionID != e.Trigger.Request.TransactionID)
  				{
  					throw new DnsCommunicationException("E3186-22: DNS response transaction ID does not match the request.", null);
  				}
  				e.Trigger.Response = response;
  				TraceIO(">dns>", e.RemoteAddress, e.Trigger.Response, e.EncodedResponse);
  				OnTransferSuccess(e.Trigger);
  			}
  			catch (Exception x)
  			{
  				error = x;

  			}
  			finally
  			{
  				CleanupRequest(e);
  			}
  			// Complete is called whether or not an error was caught, after the timer and socket
  			// have been released.
  			e.Trigger.Complete(error);
  		}
  		private static ushort NewTransactionID()
  		{
  			var bytes = new byte[2];
  			ushort id;
  			using (var rng = RandomNumberGenerator.Create())
  			{
  				do
  				{
  					rng.GetBytes(bytes);
  					// Two random bytes form a big-endian 16-bit ID; for example, 0x12 and 0x34
  					// give 0x1234. Zero is drawn again because it marks an unassigned ID.
  					id = (ushort)((bytes[0] << 8) | bytes[1]);
  				}
  				while (id == 0);
  			}
  			return id;
  		}
  		private void ProcessReceiveTimeout(IoTimeoutEvent e)
  		{
  			QueueEvent(new ErrorEvent(new DnsTimeoutException("E3171-09: DNS resolver [" + this + "] receive timeout."), e.Previous));
  		}
  		private void ProcessError(ErrorEvent e)
  		{
  			var source = e.Source;

  			// The transaction is completed with the error only when OnTransferError declines to
  			// handle it, for example because it does not retry.
  			if (source is IWithTransactEvent qe)
  			{
  				if (OnTransferError(qe.Trigger, e.Error) == false)
  				{
  					qe.Trigger.Complete(e.Error);
  				}
  			}

  			CleanupRequest(source);
  		}
  		protected override void OnSend(SendRequestEvent e)
  		{
  			UpdSendBegin(e);
  		}
  		private void UpdSendBegin(SendRequestEvent e)
  		{
  			var server = ServerEndPoint;
  			if (server == null)
  			{
  				throw new DnsConfigurationUnavailableException("E3176-04: DNS server endpoint(s) unavailable.");
  			}

  			var client = new UdpClient();
  			e.Client = client;

  			client.Connect(server);
  			// The timer is keyed by the send event, so CleanupRequest can cancel exactly this
  			// request's timeout.
  			Timers.SetTimeout(e, ResponseReceiveTimeout, () => QueueEvent(new IoTimeoutEvent(e)));

  			TraceIO("<dns<", server, e.Trigger.Request, e.EncodedRequest);
  			client.BeginSend(e.EncodedRequest, e.EncodedRequest.Length, OnUdpSendComplete, e);
  		}
  		private void OnUdpSendComplete(IAsyncResult ar)
  		{
  			int sentbytes;
  			var e = (SendRequestEvent)ar.AsyncState;
  			var client = (UdpClient)e.Client;

  			try
  			{
  				sentbytes = client.EndSend(ar);

  				var re = new ReceiveResponseEvent(e);

  				client.BeginReceive(OnUdpReceiveComplete, re);
  			}
  			catch (Exception x)
  			{
  				x = new DnsCommunicationException("E3186-21: DNS resolver communication error.", x);
  				QueueEvent(new ErrorEvent(x, e));
  			}
  		}
  		private void OnUdpReceiveComplete(IAsyncResult ar)
  		{
  			var re = (ReceiveResponseEvent)ar.AsyncState;
  			var client = (UdpClient)re.Previous.Client;

  			try
  			{
  				re.EncodedResponse = client.EndReceive(ar, ref re.RemoteAddress);
  				QueueEvent(re);
  			}
  			catch (ObjectDisposedException)
  			{
  				// Timeout - okay
  			}
  			catch (Exception x)
  			{
  				QueueEvent(new ErrorEvent(x, re));
  			}
  		}
  		private void CleanupRequest(object argument)
  		{
  			// Walks from a receive event to its send event and then to its transaction, releasing
  			// the timer and the socket at the send step; a TransactEvent or any other object ends
  			// the walk.
  			while (argument != null)
  			{
  				if (argument is ReceiveResponseEvent re)
  				{
  					argument = re?.Previous;
  				}
  				else if (argument is SendRequestEvent se)
  				{
  					argument = se.Trigger;

  					Timers.CancelTimeout(se);
  					se.Client?.Dispose();
  				}
  				else
  				{
  					argument = null;
  				}
  			}
  		}
  	}
}
