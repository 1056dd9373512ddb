/*
 * Runs a client authentication handshake with a selected node, relaying opaque protocol frames
 * until the protocol produces a ticket. On the first transaction from Initial, SendCommitment
 * picks the target, asks the protocol for its opening bytes and sends them, and the state becomes
 * Working. Each relay response in Working is read on a background task: the frame is deserialized,
 * checked for protocol id and error flag, and fed back to the protocol, whose output, if any, is
 * returned to the sender. When the protocol has nothing left to send, the ticket it registered
 * through the host interface must be present and the operation succeeds; any exception marks it
 * failed.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DORLERIA.Security;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.P4759;
using Common;

namespace BRIVOTEC.Consensus.Client.Operations
{
	public class AuthOperation : Operation, IAuthenticationProtocolHost, ICertificateKeyMap
	{
		/// <summary>
		/// Every relay this operation sends is typed as an authentication message.
		/// </summary>
		static readonly MessageType MT = new MessageType(MessageKind.Authentication);

		/// <summary>
		/// Used as the payload when no protocol data is given, so a frame never carries a null
		/// payload.
		/// </summary>
		protected static readonly byte[] NoData = new byte[ 0 ];

		readonly Lazy<IAuthenticationProtocol> _protocol;

		readonly Lazy<X509Certificate2> _certificate;

		protected X509CertificateKeyMap CertMap { get; }

		X509Certificate2 ClientCertificate
		{
			get { return _certificate.Value; }
		}

		public NetworkAddress Destination { get; set; }

		public override bool IsTicketRequired
		{
			get { return false; }
		}

		public override string OperationName
		{
			get { return "AUTH"; }
		}

		IAuthenticationProtocol Protocol
		{
			get { return _protocol.Value; }
		}

		public int ProtocolID { get; set; }

		protected NetworkAddress Target { get; private set; }

		public IContingentAccessTicket TicketExisting { get; set; }

		public IContingentAccessTicket TicketReceived { get; private set; }

		public AccessTokenInfo TokenReceived { get; private set; }

		public AuthOperation( IClientSecurityContext security )
		{
			Security = security ?? throw new ArgumentNullException();
			_protocol = new Lazy<IAuthenticationProtocol>(ValidateProtocol);
			_certificate = new Lazy<X509Certificate2>(ValidateCertificate);
			CertMap = new X509CertificateKeyMap();
		}

		protected override bool ShowIO
		{
			get { return false; }
		}

		void Check( bool condition, string message = null )
		{
			if (!condition)
				throw new ApplicationException(message ?? "E4760-03: CUBE operation AUTH failed CHECK.");
		}

		void CheckTask( Task t )
		{
			var exception = t.Exception;
			if (exception != null)
			{
				Warning(ShowVerbose, "W4760-02: CUBE operation AUTH task failed:", exception);
				SetFailed(exception);
			}
		}

		IAuthenticationProtocol ValidateProtocol()
		{
			// Only protocol id 0 is handled; it builds the P4759 client from the client
			// certificate and any existing ticket, so ProtocolID and TicketExisting must be set
			// before Protocol is first read.
			switch (ProtocolID)
			{
				case 0: return new P4759AuthClient(this, ClientCertificate, TicketExisting);
				default:
					throw new NotSupportedException("E4760-06: CUBE operation AUTH protocol" + ProtocolID + " was not supported.");
			}
		}

		X509Certificate2 ValidateCertificate()
		{
			// Loading the certificate also adds it to CertMap, so key-id lookups through
			// ICertificateKeyMap can find the client's own certificate.
			var cert = Security.GetCertificate();
			CertMap.Insert(cert);
			return cert;
		}

		X509Certificate2 ICertificateKeyMap.Lookup( string keyid )
		{
			return CertMap.Lookup(keyid);
		}

		bool ICertificateKeyMap.Insert( X509Certificate2 cert )
		{
			return CertMap.Insert(cert);
		}

		AccessTokenInfo IAuthenticationProtocolHost.Register( IContingentAccessTicket ticket, AccessTokenInfo token, int options )
		{
			// A null ticket requires a ticket already supplied in TicketExisting; otherwise the
			// received ticket must be valid and carry a client certificate. In both cases a token
			// is required, and a failed Check throws back into the protocol call.
			if (ticket == null)
			{
				// "issue" request:
				Check( TicketExisting != null );
				TicketReceived = TicketExisting;
			}
			else
			{
				// ticket retrieval outcome
				Check(ticket.IsValid);
				Check(ticket.ClientCertificate != null);
				TicketReceived = ticket;
			}
			Check(token != null);
			TokenReceived = token;

			return null;
		}

		bool IAuthenticationProtocolHost.Validate( X509Certificate2 cert, string purpose )
		{
			Warning(false, "W4763-06: TODO: validate certificate " + cert.Subject.Quote() + " for purpose " + purpose + ".");
			return true;
		}

		protected override void OnTransactBefore()
		{
			base.OnTransactBefore();

			// The handshake starts only once, on the first transaction while the state is still
			// Initial.
			if (State is Initial)
			{
				SendCommitment();
				SetState(new Working());
			}
		}

		protected override void OnTransact( Message message )
		{
			var expected = false;

			RelayMessage relay;

			if ((relay = message as RelayMessage) != null && relay.IsResponse)
			{
				if (State is Working)
				{
					// Handled off the transaction thread, and CheckTask turns a faulted task into
					// a failed operation. A relay response outside Working, and every other
					// message, goes to the base class.
					Task.Factory.StartNew(() => ReceiveMessage(relay)).ContinueWith(CheckTask);
					expected = true;
				}
			}

			if (!expected)
				base.OnTransact(message);
		}

		async void SendAuthRequest( NetworkAddress target, byte[] data = null )
		{
			var message = new RelayMessage();
			message.Type = MT;
			message.Recipient = target;

			// The frame is serialized into the body before Send, and the body is flushed after it.
			var request = new AuthenticationFrame();
			request.ProtocolID = ProtocolID;
			request.ProtocolData = data ?? NoData;

			Trace(ShowIO,
				 "M4760-01: CUBE operation AUTH <---- in state [" + State + "]",
				 request.ToDebugString(),
				 HexDump.Convert(request.ProtocolData, 16));

			AuthenticationSerializer.Serialize(request, message.Body);
			Send(message);
			await message.Body.FlushAsync();
		}

		void SendCommitment()
		{
			// Context chooses the actual node for Destination; the protocol's first call gets null
			// input because no peer data exists yet.
			Target = Context.SelectNode(Destination);

			var output = Protocol.Transact(null);
			SendAuthRequest(Target, output);
		}

		async void ReceiveMessage( RelayMessage relay )
		{
			MemoryStream buffer = null;
			try
			{
				buffer = new MemoryStream();
				// The body is copied into memory so the deserializer reads a seekable stream from
				// position zero.
				await relay.Body.CopyToAsync(buffer);
				buffer.Position = 0;

				var input = AuthenticationSerializer.Deserialize(buffer);

				Trace(ShowIO,
					  "M4760-01: CUBE operation AUTH ----> in state [" + State + "]",
					  input.ToDebugString(),
					  HexDump.Convert(input?.ProtocolData, 16));

				Check(input.ProtocolID == ProtocolID, "E4760-04: CUBE operation AUTH protocol mismatch.");

				// Handshake error in protocol session
				if ((input.Disposition & 2) != 0)
					throw new ApplicationException(input.ErrorMessage ?? "E4760-11: CUBE authentication error.");
				
				// Non-null output means the protocol expects another round, so it goes back to the
				// relay's sender and the method returns; null means the exchange has finished.
				var output = Protocol.Transact(input.ProtocolData);
				if (output != null)
				{
					Trace(ShowIO,
						  "M4760-01: CUBE operation AUTH <---- in state [" + State + "]",
						  output.ToDebugString());

					SendAuthRequest(relay.Sender, output);
					return;
				}

				// By this point the protocol must have called Register, which sets TicketReceived.
				Check(TicketReceived != null);
				var remote = Protocol.RemoteCertificate;
				Trace(ShowVerbose,
					  LogSeverity.Verbose,
					  "M5235-17: CUBE contingent access-ticket received" + (remote != null ? " from " + remote.ExtractUserName().Quote() : null) + ":",
					  TicketReceived.ToDebugString()
					 );
				SetState(new Succeeded());
			}
			catch (Exception e)
			{
				// The failure is logged and the operation marked failed; the buffer is released in
				// finally either way.
				e = e.PruneToSignificant();
				Warning(true, "W4760-16: CUBE operation AUTH protocol error: " + e.Message, e);
				SetFailed(e);
			}
			finally
			{
				buffer?.Dispose();
			}
		}

		class Working : StateBase
		{
		}
	}
}
