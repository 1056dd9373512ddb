/*
 * Client for a CUBE relay network that turns each API call (ATTACH, GET, PUT, QUERY, SUBSCRIBE and
 * so on) into one request/reply transaction on a client node. The node, notification listener,
 * certificate and access ticket are all created lazily on first use. The node is looked up from
 * Location through CUBE5122ClientManager, and the ticket comes from a P4759 authentication
 * exchange that runs before the first API call. During that exchange the protocol reaches back
 * into this object as its host: Register stores the ticket and token, and the token's access token
 * then goes out with every later transaction. Host certificates pass through CertificateValidator
 * and are kept in a key map for lookup.
 */
using DORLERIA.Streams.Abstract;
using Common;
using Common.Logging;
using Common.Statistics;
using BRIVOTEC.Components;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Sockets;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.P4759;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Factory;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Network.Relay;
using DRATAVEL.Security;
using DRATAVEL.Serialization;
using Security.Context;
using Serialization.S4450;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace DRATAVEL.Network
{
	public class CubeNetClient : ICUBE4365Client, IDisposable, ICubeNetClient, IAuthenticationProtocolHost, ICertificateKeyMap
	{
		public CubeNetClient()
		{
			// Only Lazy wrappers are built here, so nothing touches the network until a call first
			// needs the node or ticket.
			_certificate = new Lazy<X509Certificate2>(ValidateCertificate);
			_listener = new Lazy<Task<CubeNetNotificationListener>>(ValidateNotificationListener);
			_node = new Lazy<Task<INetworkClientNode>>(ValidateNode);
			InvalidateAccessTicket();
			return;
		}

		#region H5123:Host
		private Lazy<X509Certificate2> _certificate;

		/// <summary>
		/// Set by Register during the authentication exchange; ValidateAccessTicket clears this
		/// field and _tokenreceived before starting a new exchange.
		/// </summary>
		private IContingentAccessTicket _ticketreceived;

		/// <summary>
		/// Its AccessToken is attached to every transaction; while it is null (for example during
		/// AUTH), transactions go out without a token.
		/// </summary>
		private AccessTokenInfo _tokenreceived;

		/// <summary>
		/// Not readonly because InvalidateAccessTicket swaps in a fresh Lazy after a failed
		/// acquisition, so the next call retries.
		/// </summary>
		private Lazy<Task<IContingentAccessTicket>> _ticket;

		private readonly Lazy<Task<INetworkClientNode>> _node;

		private readonly Lazy<Task<CubeNetNotificationListener>> _listener;

		/// <summary>
		/// Filled by Validate and Insert, read by Lookup.
		/// </summary>
		private readonly X509CertificateKeyMap _certmap = new X509CertificateKeyMap();

		protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(CUBENetClientIOTraceFlag));

		protected bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(CUBENetClientVerboseTraceFlag));

		protected bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(CUBENetClientWarningsTraceFlag));

		/// <summary>
		/// Logs nothing when condition is false; the header pads this client's string form to 30
		/// characters before the message.
		/// </summary>
		protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
			if (!condition)
			{
				return;
			}
			Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			return;
		}

		protected void Warning(bool condition, string message, params object[] data)
		{
			if (!condition)
			{
				return;
			}
			Trace(condition: true, LogSeverity.Warning, message, data);
			return;
		}

		private async Task<INetworkClientNode> ValidateNode()
		{
			// The node is resolved from Location on first use, so Location must be set before any
			// call that needs it. ParseLocation throws on a value without ':'.
			INetworkClientNode result = await CUBE5122ClientManager.GetClientNode(Location);
			return result;
		}

		private async Task<CubeNetNotificationListener> ValidateNotificationListener()
		{
			// The listener needs the concrete relay node type. A NotSupportedException here faults
			// the Task held in the Lazy, so every later await of NotificationListener rethrows it.
			CUBE5122ClientNode node = await Node as CUBE5122ClientNode;
			CubeNetNotificationListener result;
			if (node == null)
			{
				throw new NotSupportedException();
			}
			result = new CubeNetNotificationListener(node, this);
			return result;
		}

		private X509Certificate2 Certificate => _certificate.Value;

		private X509Certificate2 ValidateCertificate()
		{
			X509Certificate2 result;
			// With no Credential the certificate is null, which makes ValidateAccessTicket skip
			// authentication and yield a null ticket.
			if (Credential != null)
			{
				ISecurityContext securityContext = Credential as ISecurityContext;
				if (securityContext == null)
				{
					throw new NotImplementedException("TODO: get certificate from [" + Credential?.ToString() + "].");
				}
				result = securityContext.GetX509Certificate2();
			}
			else
			{
				result = null;
			}
			return result;
		}
		#endregion

		#region H5172:Client
		/// <summary>
		/// Expected form is "scheme:servicename?r=endpoint...", as parsed by
		/// CUBE5122ClientManager.ParseLocation.
		/// </summary>
		public string Location { get; set; }

		public object Credential { get; set; }

		public Func<X509Certificate2, bool> CertificateValidator { get; set; }

		private Task<INetworkClientNode> Node => _node.Value;

		private Task<CubeNetNotificationListener> NotificationListener => _listener.Value;

		private ICUBEBinarySerializer Serializer => CUBE4450Serializer.Instance;

		private Task<IContingentAccessTicket> Ticket => _ticket.Value;

		public IAccessTokenFactory TokenFactory => throw new NotImplementedException();

		public bool UseWebSocket { get; set; } = false;


		private void InvalidateAccessTicket()
		{
			_ticket = new Lazy<Task<IContingentAccessTicket>>(ValidateAccessTicket);
			return;
		}

		public void Dispose()
		{
		}

		public async Task<AttachResponse> Attach(byte[] anchorkey, params AttachParameters[] parameters)
		{
			AttachRequest request = new AttachRequest();
			request.AnchorKey = anchorkey;
			request.Parameters = parameters.ToList();
			AttachResponse response = await TransactAPI<AttachRequest, AttachResponse>("ATTACH", request);
			return response;
		}

		public Task<ControlResponse> Control(ControlRequest request)
		{
			return TransactAPI<ControlRequest, ControlResponse>("CONTROL", request);
		}

		public async Task<INotificationListener> CreateNotificationListener(string instance)
		{
			return await NotificationListener;
		}

		/// <summary>
		/// The body that follows the reply object is copied into an in-memory stream by the
		/// ResponseContent callback. The stream is then rewound so the caller reads from the start;
		/// the caller owns and disposes it.
		/// </summary>
		public async Task<Stream> Get(byte[] streamkey, object parameter = null)
		{
			Stream result = new MemoryStream();
			TransactParameters tp = new TransactParameters
			{
				ResponseContent = (Stream s) => new CopyStreamAsync(s, result).Run()
			};
			GetRequest request = new GetRequest();
			request.Parameters = new GetParameters();
			request.Parameters.ContentKey = streamkey;
			GetResponse response = await TransactAPI<GetRequest, GetResponse>("GET", request, tp);
			result.Position = 0L;
			return result;
		}

		public async Task<bool> Head(byte[] streamkey, object parameter = null)
		{
			HeadRequest request = new HeadRequest();
			request.Parameters = new HeadParameters();
			request.Parameters.ContentKey = streamkey;
			HeadResponse response = await TransactAPI<HeadRequest, HeadResponse>("HEAD", request);
			return response.Exists;
		}

		/// <summary>
		/// Returns only those keys the server reports as existing; the HEAD reply's KeysExisting
		/// carries them back.
		/// </summary>
		public async Task<IEnumerable<byte[]>> Head(IEnumerable<byte[]> keys)
		{
			StreamKeySet kset = new StreamKeySet();
			kset.StreamKeys = keys.ToList();
			kset = await Head(kset);
			return kset.StreamKeys;
		}

		public async Task<StreamKeySet> Head(StreamKeySet argument)
		{
			HeadRequest request = new HeadRequest();
			request.KeysToCheck = argument;
			HeadResponse response = await TransactAPI<HeadRequest, HeadResponse>("HEAD", request);
			StreamKeySet result;
			// A reply without KeysExisting is turned into an empty set rather than null.
			if (response.KeysExisting == null)
			{
				result = new StreamKeySet();
			}
			else
			{
				result = response.KeysExisting;
			}
			return result;
		}

		public Task<ManifestResponse> Manifest(ManifestRequest request)
		{
			return TransactAPI<ManifestRequest, ManifestResponse>("MANIFEST", request);
		}

		public Task<PullResult> Pull(PullParameters parameters)
		{
			throw new NotImplementedException();
		}

		public Task<PushResult> Push(PushRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The source stream is appended after the serialized PutRequest in the same transaction.
		/// The server's reply supplies the content key that is returned.
		/// </summary>
		public async Task<Byte[]> Put(Stream source, PutParameters parameter = null)
		{
			PutRequest request = new PutRequest();
			request.Parameters = parameter;
			TransactParameters tp = new TransactParameters();
			tp.RequestContent = source;
			PutResponse response = await TransactAPI<PutRequest, PutResponse>("PUT", request, tp);
			return response.ContentKey;
		}

		public Task<QueryResponse> Query(QueryRequest request)
		{
			return TransactAPI<QueryRequest, QueryResponse>("QUERY", request);
		}

		public Task<RetentionResponse> Retain(RetentionRequest request)
		{
			return TransactAPI<RetentionRequest, RetentionResponse>("RETAIN", request);
		}

		public Task<StatusResponse> Status(StatusRequest request = null)
		{
			request = request ?? new StatusRequest();
			return TransactAPI<StatusRequest, StatusResponse>("STATUS", request);
		}

		public async Task<SubscribeResponse> Subscribe(SubscribeRequest request = null)
		{
			request = request ?? new SubscribeRequest();
			// The listener is obtained before the SUBSCRIBE call. If the node is not a
			// CUBE5122ClientNode, this throws NotSupportedException, and the cast below is never
			// reached.
			CubeNetNotificationListener listener = await NotificationListener;
			SubscribeResponse response = await TransactAPI<SubscribeRequest, SubscribeResponse>("SUBSCRIBE", request);
			CUBE5122ClientNode obj = (CUBE5122ClientNode)(await Node);
			// Registration happens only after the server accepted the subscription, and only when
			// the request names something to add.
			if (null != request.Add)
				obj.RegisterNotificationListener(listener, request.Add);
			return response;
		}

		private async Task<IContingentAccessTicket> ValidateAccessTicket()
		{
			IContingentAccessTicket result = null;
			Byte[] data = null;
			_tokenreceived = null;
			_ticketreceived = null;
			try
			{
				X509Certificate2 cert = Certificate;
				if (cert == null)
				{
				}
				else
				{
					// The protocol gets this object as its host, so it can call Register with the
					// ticket and token it obtains.
					IAuthenticationProtocol ap = new P4759AuthClient(this, Certificate);
					INetworkClientNode node = await Node;
					Trace(ShowVerbose, LogSeverity.Information, "M5161-10: acquiring access ticket using protocol " + ap.ProtocolIdentifier.Quote() + " on node [" + ((object)node)?.ToString() + "] ...");
					// Each turn feeds the server's last reply into the protocol, starting with
					// null. The protocol returns the next message to send, or null once the
					// exchange is finished, which ends the loop.
					while (true)
					{
						data = ap.Transact(data);
						if (data == null)
						{
							break;
						}
						AuthenticationRequest q = new AuthenticationRequest();
						q.ProtocolIdentifier = ap.ProtocolIdentifier;
						q.Data = data;
						// Uses the node overload directly. The other overload awaits _ticket,
						// which is the very task being computed here and would never complete.
						AuthenticationResponse r = await TransactAPI<AuthenticationRequest, AuthenticationResponse>(node, "AUTH", q);
						data = r.Data;
					}
					Trace(ShowVerbose, LogSeverity.Report, "M5161-10: CUBE network authentication completed:", _tokenreceived.ToDebugString(), _ticketreceived.ToDebugString());
					// The result is whatever ticket Register stored during the exchange.
					result = _ticketreceived;
				}
			}
			finally
			{
			}
			return result;
		}

		private async Task<R> TransactAPI<Q, R>(string method, Q input, TransactParameters p = null)
		{
			// Captures the current Lazy so the check below can tell whether another caller has
			// already replaced it.
			Lazy<Task<IContingentAccessTicket>> ticket = _ticket;
			try
			{
				// Every API call waits for the access ticket, so the first call triggers
				// authentication and later calls reuse the cached result.
				await ticket.Value;
			}
			catch
			{
				// Resets only if no concurrent caller has already installed a newer attempt, so a
				// fresh retry is not thrown away by a stale failure.
				if (_ticket == ticket)
				{
					InvalidateAccessTicket();
				}
				throw;
			}
			INetworkClientNode node = await Node;
			R result = await TransactAPI<Q, R>(node, method, input, p);
			return result;
		}

		private async Task<R> TransactAPI<Q, R>(INetworkClientNode node, string method, Q input, TransactParameters p = null)
		{
			Stream sin = null;
			Stream sout = null;
			Exception error = null;
			R result = default(R);
			PerformanceEvent perfe = new PerformanceEvent("CUBE.Client.CRRP." + method);
			Object reply;
			try
			{
				// The request is serialized into memory and rewound. Any request content is then
				// chained after it, so the node sends both as one stream.
				sin = new MemoryStream();
				Serializer.SerializeToStream(sin, input);
				sin.Position = 0L;
				Stream contentin = p?.RequestContent;
				if (contentin != null)
				{
					sin = new ConcatenatedStream(sin, contentin);
				}
				INetworkClientNode gv = node;
				Stream gw = sin;
				Byte[] s = _tokenreceived?.AccessToken;
				// The access token from Register travels with the request; it is null before
				// authentication completes.
				sout = await gv.TransactStream(gw, null, default(CancellationToken), s, default(long?));
				// The reply is read as an untyped object first, so a server ErrorIndication can be
				// told apart from the expected response type.
				reply = Serializer.DeserializeFromStream<Object>(sout);
				ErrorIndication rerror = reply as ErrorIndication;
				if (rerror != null)
				{
					// The server's error message is parsed into the thrown exception.
					throw new ApplicationException("E5123-12: CUBE client " + method + " transaction error.").ParseSummaryErrorMessage(rerror.ErrorMessage);
				}
				if (!(reply is R))
				{
					throw new ApplicationException("E5123-13: CUBE client received unexpected [" + reply?.ToString() + "].");
				}
				result = (R)reply;
				// The response-content callback must run here, before the finally block disposes
				// sout. It reads whatever follows the reply object.
				Func<Stream, Task> contentout = p?.ResponseContent;
				if (contentout != null)
				{
					await contentout(sout);
				}
				return result;
			}
			catch (Exception ex)
			{
				error = ex;
				// Adds an error-specific key, e.g. "CUBE.Client.CRRP.GET.IOException" for a failed
				// GET.
				perfe.AddEventKey("CUBE.Client.CRRP." + method + "." + error.GetType().Name);
				throw;
			}
			finally
			{
				sout?.Dispose();
				sin?.Dispose();
				perfe.Dispose();
				// Logged when I/O tracing is on, or on failure when warning tracing is on;
				// failures are logged at Warning severity.
				Trace(ShowIO || (error != null && ShowWarnings), (error == null) ? LogSeverity.Report : LogSeverity.Warning, "M5161-08: CUBE method " + method + " " + ((error == null) ? "successful" : "failed") + ":", input.ToDebugString(), result.ToDebugString(), error);
			}
		}
		#endregion

		#region H5161:P47xx.Peer
		/// <summary>
		/// Optional extras for a transaction. RequestContent is sent after the serialized request,
		/// and ResponseContent receives the response stream after the reply object has been read.
		/// </summary>
		private class TransactParameters
		{
			public Stream RequestContent;

			public Func<Stream, Task> ResponseContent;
		}
		#endregion

		#region H4936:P4759.Peer
		/// <summary>
		/// Host callback from the authentication protocol; the stored pair becomes the ticket that
		/// ValidateAccessTicket returns and the token sent on later transactions.
		/// </summary>
		public AccessTokenInfo Register(IContingentAccessTicket ticket, AccessTokenInfo token, int options)
		{
			_ticketreceived = ticket;
			_tokenreceived = token;
			return token;
		}
		#endregion

		#region H5170:ICubePeerHost
		public bool Validate(X509Certificate2 cert, string purpose)
		{
			bool result;
			// Without a validator every host certificate is accepted, and a Notice is logged each
			// time.
			if (CertificateValidator == null)
			{
				Trace(condition: true, LogSeverity.Notice, "R5161-11: host " + cert.Subject.Quote() + " was not validated.");
				result = true;
			}
			else
			{
				result = CertificateValidator(cert);
			}
			// Only accepted certificates enter the map; the "accepted" trace appears only when
			// Insert reports true.
			if (result && _certmap.Insert(cert))
			{
				Trace(ShowVerbose, LogSeverity.Information, "R5170-05: CUBE host certificate " + cert.Subject.Quote() + " accepted.");
			}
			return result;
		}

		public X509Certificate2 Lookup(string keyid)
		{
			X509Certificate2 result = _certmap.Lookup(keyid);
			return result;
		}

		/// <summary>
		/// Reports true whatever the map's own Insert returns.
		/// </summary>
		public bool Insert(X509Certificate2 cert)
		{
			_certmap.Insert(cert);
			return true;
		}
		#endregion
	}
}
