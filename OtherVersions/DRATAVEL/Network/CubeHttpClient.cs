/*
 * Implements a client for a CUBE repository that sends API requests over HTTP or a pooled web
 * socket and moves content streams over HTTP. A StatefulObject state machine controls connection
 * setup. The first queued event moves the client from Initial to Connecting, and that state runs
 * ConnectWork on a background task. ConnectWork probes the location with OPTIONS under each
 * candidate authentication method and posts a ConnectStatusEvent, which moves the client to
 * Running or Failed. HTTP requests are handed out through AllocateRequestEvent and returned with
 * ReleaseRequest, at most NumberOfParallelRequests at a time. The authentication method picked
 * while connecting decides whether each request carries client certificates or a bearer token.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

using Common;
using Common.X509;
using Common.Stateful;
using Communication.Client.WebSocket;
using Security.Context;
using Security.OAuth;
using Security.Streams;
using Serialization.S4450;

using DRATAVEL;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL.Network;
using DRATAVEL.Security;
using DRATAVEL.Serialization;
using DRATAVEL.Configuration;

namespace DRATAVEL.Network
{
	/// <summary>
	/// The event handlers registered in the constructor run one event at a time. The waiter queues,
	/// _active and _sauth are changed only from those handlers.
	/// </summary>
	public class CubeHttpClient: StatefulObject, ICUBE4365Client, IDisposable, DRATAVEL.Factory.ICubeHttpClient
	{
		/// <summary>
		/// Callers waiting for an HttpWebRequest. Entries are added while Connecting or while every
		/// slot is busy, handed requests by ScheduleWaiters, and all failed by FailWaiters.
		/// </summary>
		private readonly WaitableEventQueue<CubeHttpClient.AllocateRequestEvent> _waiters;
		/// <summary>
		/// ConnectionWait callers parked while Connecting. When Running is entered they are queued
		/// again as events, so ProcessConnectWait completes them.
		/// </summary>
		private readonly WaitableEventQueue<CubeHttpClient.ConnectWaitEvent> _connectwaiters;
		/// <summary>
		/// Requests handed out and not yet released. Its count is kept at or below
		/// NumberOfParallelRequests.
		/// </summary>
		private readonly HashSet<HttpWebRequest> _active;
		/// <summary>
		/// Per-instance number drawn from _idseed and shown by ToString, for example
		/// "CubeHttpClient(3)".
		/// </summary>
		private readonly int _id;
		/// <summary>
		/// Authentication method chosen by a successful OPTIONS probe. It stays None until
		/// ProcessConnectStatus records the chosen method.
		/// </summary>
		private CubeHttpClient.AuthStatus _sauth = CubeHttpClient.AuthStatus.None;
		/// <summary>
		/// Raw location text. It is parsed only when _location is first read.
		/// </summary>
		private string _givenlocation;
		/// <summary>
		/// Once Value has been read, the Location setter throws, so the URI cannot change under
		/// live requests.
		/// </summary>
		private readonly Lazy<Uri> _location;
		/// <summary>
		/// Raw credential object. Only null or an ISecurityContext passes ValidateSecurity.
		/// </summary>
		private object _givencredential;
		/// <summary>
		/// Once evaluated, the Credential setter throws, because the certificates and user name
		/// derived from it are already in use.
		/// </summary>
		private Lazy<ISecurityContext> _security;
		private Lazy<X509Certificate2Collection> _clientcertificates;
		/// <summary>
		/// Cached token and its UTC expiry. The default expiry of DateTime.MinValue makes the first
		/// GetAccessToken call fetch a token.
		/// </summary>
		private AccessToken _token;
		private DateTime _tokenexpires;
		/// <summary>
		/// Shared across instances and incremented atomically in the constructor, so ids stay
		/// unique even when clients are created on several threads.
		/// </summary>
		private static int _idseed;

		/// <summary>
		/// Every read calls GetAccessToken, which may fetch a new token from AccessTokenManager.
		/// </summary>
		protected Task<string> AccessToken
          => GetAccessToken();
		public X509Certificate2Collection ClientCertificates
          => _clientcertificates.Value;
		/// <summary>
		/// Used for both timeouts of each OPTIONS probe in ConnectWork (8000 ms).
		/// </summary>
		private TimeSpan ConnectTimeout
          => TimeSpan.FromSeconds( 8 );
		/// <summary>
		/// Accepts any object. An unsupported type is only rejected at first use, when
		/// ValidateSecurity throws E4911-10.
		/// </summary>
		public object Credential
        {
			get => _givencredential;
			set
			{
				if( _security.IsValueCreated )
					throw new InvalidOperationException("E4911-08: credential was already evaluated.");

				_givencredential = value;
			}
		}
		private static string InterfaceVersion
          => DRATAVEL_InterfaceTypeSet.InterfaceVersion;
		public string Location
		{
			get => _givenlocation;
			set
			{
				if( _location.IsValueCreated )
					throw new InvalidOperationException("E4910-08: location can not be modified.");

				// this assignment doesn't go into effect until _location.Value is accessed.
				_givenlocation = value;
			}
		}
		/// <summary>
		/// The first read runs ValidateLocation and may throw ArgumentException. After that read,
		/// Location can no longer be assigned.
		/// </summary>
		private Uri LocationURI
			=> _location.Value;
		/// <summary>
		/// Host and port only, for messages. A location on the default HTTPS port shows as
		/// "host:443".
		/// </summary>
		private string LocationDebugName
			=> LocationURI.Host + ":" + LocationURI.Port.ToString();
		/// <summary>
		/// Fetched from the factory on every access rather than cached.
		/// </summary>
		private ICUBEBinarySerializer Serializer
			=> DRATAVELFactory.GetSerializer();
		/// <summary>
		/// With one slot, ScheduleWaiters hands out a single HttpWebRequest at a time. Every HTTP
		/// operation must call ReleaseRequest before the next waiter can proceed.
		/// </summary>
		protected int NumberOfParallelRequests
			=> 1;
		protected int NumberOfParallelWebSockets
			=> 1;
		private ISecurityContext Security
          => _security.Value;
		/// <summary>
		/// True for AccessToken and Anonymous, because ShouldUseAccessToken compares against
		/// Certificate in enum order.
		/// </summary>
		protected bool UseAccessToken
          => ShouldUseAccessToken();
		/// <summary>
		/// Null when no credential was given, and CheckOptionResponse then expects "anonymous".
		/// </summary>
		public string UserName
			=> this.Security?.UserName;
		/// <summary>
		/// Chooses the transport in TransactAPI only. Get, Head and Put always use HTTP.
		/// </summary>
		public bool UseWebSocket
        { 
			get;
			set;
		}
		private bool WasDisposed
        {
			get;
			set;
		}
		/// <summary>
		/// Shared web-socket pool used by all clients.
		/// </summary>
		private WebSocketPool WSPOOL
          => WebSocketPool.Instance;
		
		// ---------------------------------------------------------------------

		public CubeHttpClient():
			base()
		{
			// The first client created gets 1.
			_id = Interlocked.Increment(ref CubeHttpClient._idseed);

			_waiters = new WaitableEventQueue<CubeHttpClient.AllocateRequestEvent>();
			_connectwaiters = new WaitableEventQueue<CubeHttpClient.ConnectWaitEvent>();

			_active = new HashSet<HttpWebRequest>();

			// These three values are lazy so that Location and Credential can be set after
			// construction. Validation runs on first use instead.
			_location = new Lazy<Uri>( ValidateLocation );
			_security = new Lazy<ISecurityContext>( ValidateSecurity );
			_clientcertificates = new Lazy<X509Certificate2Collection>( ValidateClientCertificates );

			// Routes each event type queued through QueueEvent to its Process method.
			base.AddHandler<CubeHttpClient.AllocateRequestEvent>( ProcessAllocateRequest );
			base.AddHandler<CubeHttpClient.ReleaseRequestEvent>( ProcessReleaseRequest );
			base.AddHandler<CubeHttpClient.ConnectStatusEvent>( ProcessConnectStatus );
			base.AddHandler<CubeHttpClient.ConnectWaitEvent>( ProcessConnectWait );
		}

		// ---------------------------------------------------------------------

		protected override bool ShowEvents
			=> ClassTrace.IsTraceEnabled( typeof(DRATAVELClientEventsTraceFlag) );
		protected virtual bool ShowIO
			=> ClassTrace.IsTraceEnabled( typeof(DRATAVELClientIOTraceFlag) );
		protected virtual bool ShowStreams
			=> ClassTrace.IsTraceEnabled( typeof(DRATAVELClientStreamsTraceFlag) );
		protected bool Verbose
			=> ClassTrace.IsTraceEnabled( typeof(DRATAVELVerboseTraceFlag) );
		/// <summary>
		/// Verbose turns on connect, warning and validation tracing together.
		/// </summary>
		protected bool ShowConnect
			=> Verbose || ClassTrace.IsTraceEnabled( typeof(DRATAVELConnectTraceFlag) );
		protected bool ShowWarnings
			=> Verbose || ClassTrace.IsTraceEnabled( typeof(DRATAVELWarningsTraceFlag) );
		protected bool ShowValidation
			=> Verbose;

		// ---------------------------------------------------------------------

		public override string ToString()
			=> GetType().Name + "(" + _id.ToString() + ")";

		/// <summary>
		/// Assertion helper for state-machine preconditions. A false condition throws
		/// ApplicationException with the given or default message.
		/// </summary>
		private void Check( bool condition, string message = null)
		{
			if( !condition )
				throw new ApplicationException(message ?? "E4267-02: CUBE client check failed.");
		}

		/// <summary>
		/// The Conditional attribute removes calls in non-DEBUG builds, including evaluation of
		/// their arguments such as ToDebugString.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void TraceIO( string message, object pdu )
			=> Trace( ShowIO, message, pdu.ToDebugString() );

		protected override void Dispose( bool disposing )
		{
			// reserved!
		}

		/// <summary>
		/// Rejects a missing location (E4910-09) and any string that is not an absolute URI, such
		/// as "repo/path" (E4910-10).
		/// </summary>
		private Uri ValidateLocation()
		{
			if( _givenlocation == null )
				throw new ArgumentException("E4910-09: location was not specified.");

			if( !Uri.TryCreate(_givenlocation, UriKind.Absolute, out var uri ) )
				throw new ArgumentException("E4910-10: location argument was not accepted.");

			return uri;
		}

		/// <summary>
		/// A null credential yields a null context, which DetermineAuthMethods maps to anonymous
		/// access. Any other non-ISecurityContext value throws.
		/// </summary>
		private ISecurityContext ValidateSecurity()
		{
			ISecurityContext securitycontext;

			switch( _givencredential )
			{
				case ISecurityContext isc0:
				securitycontext = isc0;
				break;

				case null:
				securitycontext = null;
				break;

				default:
				throw new ArgumentException("E4911-10: credential [" + _givencredential?.ToString() + "] was not supported.");
			}

			if( securitycontext != null )
				Trace(ShowValidation, "M4911-13: using credential [" + securitycontext + "]" );

			return securitycontext;
		}

		/// <summary>
		/// Asks the security context for its "x509" material. A context that throws
		/// NotSupportedException gives null, so certificate authentication then adds no
		/// certificates.
		/// </summary>
		private X509Certificate2Collection ValidateClientCertificates()
		{
			X509Certificate2Collection clientcertificates;

			if( Security == null )
				clientcertificates = null;
			else
			{
				try
				{
					clientcertificates = (X509Certificate2Collection)Security.GetCertificate( "x509" );
				}
				catch( NotSupportedException nsc )
				{
					Warning( Verbose, "W4911-14: credential [" + Security + "] does not support certificates:", nsc );
					clientcertificates = null;
				}
			}
			return clientcertificates;
		}

		/// <summary>
		/// Turns transport failures into client exceptions. An HTTP error response becomes
		/// CubeAccessException for 403, FileNotFoundException for 404, and CubeClientException with
		/// the status for anything else. Any response body text is turned into an inner exception.
		/// Other WebExceptions are wrapped without status details, and every other exception type
		/// is returned unchanged.
		/// </summary>
		private Exception TranslateException( Exception error, string method )
		{
			HttpWebResponse httpresponse;
			Exception result;

			Exception hosterror = null;

			switch( error )
			{
				case WebException wex when WebExceptionStatus.ProtocolError == wex.Status && wex.Response is HttpWebResponse hwr:
				httpresponse = hwr;

				// Reading the body consumes the response stream. A body that cannot be read gives
				// null and only a warning.
				if( TryReadResponseText( hwr ) is string text )
					hosterror = hosterror.ParseSummaryErrorMessage(text, typeof(CubeServerException));

				switch( httpresponse.StatusCode )
				{
					case HttpStatusCode.Forbidden:
					result = new CubeAccessException($"E5026-05: CUBE method {method} on {LocationDebugName.Quote()} access denied.", hosterror );
					break;

					case HttpStatusCode.NotFound:
					result = new FileNotFoundException($"E4363-09: CUBE method {method} on {LocationDebugName.Quote()} requested item not found.", hosterror);
					break;

					default:
					result = new CubeClientException($"E5137-01: CUBE method {method} on {LocationDebugName.Quote()} failed ({httpresponse.StatusCode}):", hosterror );
					break;
				}
				break;

				case WebException _:
				result = new CubeClientException($"E4545-01: CUBE method {method} on {LocationDebugName.Quote()} failed.", error);
				break;

				default:
				result = error;
				break;
			}
			return result;
		}

		/// <summary>
		/// Returns null rather than throwing when the stream cannot be read, so error translation
		/// still produces its own exception.
		/// </summary>
		private string TryReadResponseText( HttpWebResponse response )
		{
			string result = null;
			try
			{
				using( Stream src = response.GetResponseStream() )
					result = new StreamReader(src).ReadToEnd();
			}
			catch( Exception ex )
			{
				Warning(false, "W5026-12: unable to extract response-text.", ex);
				result = null;
			}
			return result;
		}

		// ---------------------------------------------- Client API Methods ---

		public async Task<AttachResponse> Attach( byte[] anchorkey, params AttachParameters[] parameters )
		{
			var request = new AttachRequest()
			{
				AnchorKey = anchorkey,
				Parameters = parameters.ToList(),
			};

			// Runs through TransactAPI, so it waits for the connection and uses the selected
			// transport.
			var response = await TransactAPI<AttachRequest, AttachResponse>( "ATTACH", request);

			// Each result marked Unsuccessful is converted by ConvertToException. If any is
			// present, the whole call throws, even when other results succeeded.
			var errormessages = response.Results.Where( r => r.Disposition == AttachDisposition.Unsuccessful ).Select( ConvertToException).ToList();
			if( errormessages.Any() )
				throw errormessages.CombineToOne();

			return response;
		}


		/// <summary>
		/// Sends the stream key Base32-encoded in query parameter "d". Returns the live response
		/// stream, which the caller owns and must dispose.
		/// </summary>
		public async Task<Stream> Get( byte[] streamkey, object parameter = null )
		{
			Stream result;
			Exception error = null;
			HttpWebRequest request = null;

			var queryparams = new NameValueCollection();
			// Disposed in finally, so the measurement ends whether the call succeeds or throws.
			var perfe = new Common.Statistics.PerformanceEvent( "CUBE.Client.HTTP.GET");
			try
			{
				queryparams.Add("d", streamkey.ToBase32());
				request = await CreateRequest("GET", queryparams);

				var response = (HttpWebResponse)await request.GetResponseAsync();
				result = response.GetResponseStream();

				if( ShowStreams )
					Common.Log.Create( Common.LogSeverity.Debug ).WithHeader( "M5052-05: GET " + DigestFormatter.To20String(streamkey) + " OK" ).Submit();
			}
			catch( Exception ex )
			{
				// Every failure, including creating the request, passes through
				// TranslateException. For example, a 404 arrives as FileNotFoundException.
				throw TranslateException(ex, "GET").PreserveStackTrace();
			}
			finally
			{
				TraceIO("M4264-23: CUBE client ----> GET " + DigestFormatter.To20String(streamkey), error );

				// The slot is released while the caller still reads the returned stream. _active
				// counts handed-out request objects, not open downloads.
				ReleaseRequest(request);

				perfe.Dispose();
			}
			return result;
		}

		/// <summary>
		/// Answers whether the server has the stream: 200 gives true, 404 gives false, and any
		/// other status throws.
		/// </summary>
		public async Task<bool> Head( byte[] streamkey, object parameter = null )
		{
			bool result = true;
			Exception error = null;

			HttpWebRequest request = null;

			var queryparams = new NameValueCollection();
			try
			{
				queryparams.Add("d", streamkey.ToBase32());

				request = await CreateRequest("HEAD", queryparams);
				HttpWebResponse response;
				try
				{
					// GetResponseAsync throws WebException for 404. The inner catch recovers that
					// response so the switch below can read its status. A WebException without an
					// HTTP response is rethrown.
					response = (HttpWebResponse)await request.GetResponseAsync();
				}
				catch( WebException wex )
				{
					if( wex.Response is HttpWebResponse er )
						response = er;
					else
						throw wex.PreserveStackTrace();
				}

				// Disposes the response after the status has been read. HEAD carries no body to
				// consume.
				using( response )
				switch( response.StatusCode )
				{
					case HttpStatusCode.OK:
					result = true;
					break;

					case HttpStatusCode.NotFound:
					result = false;
					break;

					default:
					throw new ApplicationException("E4292-22: status code " + response.StatusCode + " was unexpected.");
				}
			}
			catch( Exception ex )
			{
				// The ApplicationException for an unexpected status is not a WebException, so
				// TranslateException passes it through unchanged.
				throw TranslateException(ex, "HEAD").PreserveStackTrace();
			}
			finally
			{
				TraceIO("M4292-17: CUBE client ----> HEAD " + DigestFormatter.To20String(streamkey) + " -> " + result + ".", error);

				ReleaseRequest(request);
			}
			return result;
		}

		/// <summary>
		/// Batch form: POSTs a serialized StreamKeySet to the "HEAD" suffix and returns the
		/// StreamKeySet the server sends back. Any status other than 200 throws.
		/// </summary>
		public async Task<StreamKeySet> Head( StreamKeySet argument )
		{
			StreamKeySet result;
			Exception error = null;

			HttpWebRequest request = null;

			try
			{
				request = await CreateRequest("POST", null, "HEAD" );
				request.ContentType = "x-application/cube4296";
				// Writes the request body synchronously before waiting for the response.
				using( Stream s = request.GetRequestStream() )
					StreamKeySetSerializer.Serialize( argument, s );

				HttpWebResponse response;
				try
				{
					response = (HttpWebResponse)await request.GetResponseAsync();
				}
				catch( WebException wex )
				{
					if( wex.Response is HttpWebResponse er )
						response = er;
					else
						throw wex.PreserveStackTrace();
				}

				if( HttpStatusCode.OK != response.StatusCode )
					throw new ApplicationException("E4292-22: CUBE status code " + response.StatusCode + " was unexpected.");

				using( Stream s = response.GetResponseStream() )
					result = StreamKeySetSerializer.Deserialize( s, int.MaxValue );
			}
			catch( Exception ex )
			{
				throw TranslateException(ex, "HEAD").PreserveStackTrace();
			}
			finally
			{
				TraceIO("M4296-04: HEAD (multiple) -> " + (error == null ? "OK" : error.Message ), error);

				ReleaseRequest(request);
			}
			return result;
		}

		/// <summary>
		/// Wraps the keys in a StreamKeySet for the batch call and returns the keys of the reply.
		/// </summary>
		public async Task<IEnumerable<byte[]>> Head( IEnumerable<byte[]> keys )
		{
			var keyset = new StreamKeySet();
			keyset.StreamKeys = keys.ToList();
			
			keyset = await Head( keyset );

			return keyset.StreamKeys;
		}


		public async Task<ManifestResponse> Manifest( ManifestRequest request )
		{
			return await TransactAPI<ManifestRequest, ManifestResponse>( "MANIFEST", request );
		}

		public async Task<QueryResponse> Query( QueryRequest request )
		{
			return await TransactAPI<QueryRequest, QueryResponse>( "QUERY", request );
		}

		/// <summary>
		/// Uploads a stream and returns its SHA-256 digest as reported by the server. The body is
		/// written through SHA256DigestWriteStream, and the local digest must match the Base32
		/// digest in the response header.
		/// </summary>
		public async Task<byte[]> Put( Stream source, PutParameters parameter = null )
		{
			byte[] result = null;
			Exception error = null;

			HttpWebRequest request = null;

			byte[] sdigest = null;
			var perfe = new Common.Statistics.PerformanceEvent( "CUBE.Client.HTTP.PUT");
			try
			{
				request = await CreateRequest( "POST", null, "PUT" );

				var retentions = parameter?.Retention;
				if( retentions != null )
				{
					// The header value is the retention policy names joined by ToSeparatorList.
					request.Headers.Add( "X-CUBE-4365-05-RetentionPolicy", retentions.Select( e => e.PolicyName).ToSeparatorList() );
				}
				using( var destination = await request.GetRequestStreamAsync() )
				using( var digeststream = new SHA256DigestWriteStream(destination ) )
				{
					// Copies from the source's current position to its end. The digest covers
					// exactly the bytes sent.
					await source.CopyToAsync( digeststream );

					sdigest = digeststream.GetDigest();
				}

				using( var response = (HttpWebResponse)await request.GetResponseAsync() )
				{
				// A missing or undecodable digest header fails the upload (E4263-16), as does a
				// digest that differs from the local one (E4263-17).
				if( response.GetResponseHeader("X4263-15_SHA256") is string dtext && Base32Encoding.TryGetBytes(dtext, out var rdigest) )
				{
					if( ByteArrayComparer.CompareS( sdigest, rdigest) != 0 )
					{
						throw new CubeClientException("E4263-17: CUBE client PUT transfer digest mismatch." );
					}
				}
				else
					throw new CubeClientException("E4263-16: CUBE client unable to extract digest from PUT response.");

				if( ShowStreams )
					Common.Log.Create( Common.LogSeverity.Trace ).WithHeader( "M5052-05: PUT " + DigestFormatter.To20String(rdigest) + " OK" ).Submit();

				// Returns the server digest, which at this point equals the locally computed one.
				result = rdigest;
				}
			}
			catch( Exception ex )
			{
				throw TranslateException(ex, "PUT").PreserveStackTrace();
			}
			finally
			{
				TraceIO("M2464-24: CUBE client <---> PUT " + (sdigest == null ? null : DigestFormatter.To20String(sdigest)), error );

				ReleaseRequest(request);

				perfe.Dispose();
			}
			return result;
		}

		public async Task<RetentionResponse> Retain( RetentionRequest request )
		{
			return await TransactAPI<RetentionRequest, RetentionResponse>("RETAIN", request);
		}

		public async Task<StatusResponse> Status( StatusRequest request = null )
		{
			request = request ?? new StatusRequest();
			return await TransactAPI<StatusRequest, StatusResponse>("STATUS", request);
		}

		public async Task<SubscribeResponse> Subscribe( SubscribeRequest request = null )
		{
			request = request ?? new SubscribeRequest();
			return await TransactAPI<SubscribeRequest, SubscribeResponse>("SUBSCRIBE", request);
		}

		public async Task<PullResult> Pull( PullParameters parameters )
		{
			return await TransactAPI<PullParameters, PullResult>("PULL", parameters);
		}

		public async Task<PushResult> Push( PushRequest request )
		{
			return await TransactAPI<PushRequest, PushResult>("PUSH", request);
		}

		/// <summary>
		/// Shared entry for all serialized API calls. It waits until the client is connected, then
		/// dispatches on UseWebSocket.
		/// </summary>
		private async Task<R> TransactAPI<Q, R>(string method, Q input)
		{
			// Must not be called from inside event processing, because it queues events and waits
			// on them.
			Check( !IsProcessing );

			// For example "CUBE.Client.WS.QUERY" or "CUBE.Client.HTTP.PUSH".
			var prefix = "CUBE.Client." + (UseWebSocket ? "WS" : "HTTP") + "." + method;

			var perfe = new Common.Statistics.PerformanceEvent( prefix );
			try
			{
				await ConnectionWait();

				if( !UseWebSocket)
					return await TransactAPI_HTTP<Q, R>( method, input);

				return await TransactAPI_WS<Q, R>( method, input);
			}
			catch( Exception ex )
			{
				// Records the failure type as an extra key, such as
				// "CUBE.Client.HTTP.PUSH.CubeClientException".
				perfe.AddEventKey(prefix + "." + ex.GetType().Name);
				// Every failure, including a failed connection from ConnectionWait, reaches the
				// caller wrapped as CubeTransactionException.
				throw new CubeTransactionException("E5155-10: CUBE method " + method + " transaction failed.", ex );
			}
			finally
			{
				perfe.Dispose();
			}
		}

		/// <summary>
		/// POSTs the serialized request to the location plus the method name as a relative suffix,
		/// with 10-second timeouts, and deserializes the reply into R.
		/// </summary>
		private async Task<R> TransactAPI_HTTP<Q, R>(string method, Q input)
        {
			var wexstatus = WebExceptionStatus.Success;
			HttpWebRequest request = null;
			HttpWebResponse response;
			Exception error;
			try
			{
				request = await CreateRequest("POST", null, method);
				request.ContentType = "x-application/dratavel";
				request.Timeout = 10000;
				request.ReadWriteTimeout = 10000;

				// Serializes into memory first and then copies, so a serialization failure throws
				// before any request body bytes are sent.
				using( var buffer = new MemoryStream() )
				{
					using( var stream = await request.GetRequestStreamAsync() )
					{
						Serializer.SerializeToStream( buffer, input );
						buffer.Position = 0;
						await buffer.CopyToAsync(stream);
						await stream.FlushAsync();
					}
				}

				TraceIO("M4267-06: CUBE client <---- [" + input + "]:", input );

				response = (HttpWebResponse)await request.GetResponseAsync();
				error = null;
			}
			catch( WebException ex )
			{
				// Only WebException is translated here. Other exceptions propagate unchanged to
				// TransactAPI.
				throw TranslateException(ex, method).PreserveStackTrace();
			}
			finally
			{
				// The slot is freed as soon as the response arrives. The response body stays
				// readable afterwards.
				ReleaseRequest(request);
			}

			// Error statuses from 4xx and 5xx already threw as WebException. This block handles
			// success or redirect codes other than 200, such as 204.
			if( (error != null) || (HttpStatusCode.OK != response.StatusCode) )
			{
				string responsetext;
				try
				{
					using( var rs = response.GetResponseStream() )
						responsetext = new StreamReader(rs).ReadToEnd();
				}
				catch( Exception ex )
				{
					responsetext = "unavailable: " + ex.ToSummaryString();
				}

				Warning( Verbose, "E4267-03: CUBE client HTTP request failed (" + wexstatus + ", " + (int)response.StatusCode + "):", responsetext ?? "(no response content)", error?.ToString() );

				var errors = new List<Exception>();
				if( error != null )
					errors.Add(error);
				// Each line fragment shaped like the coded messages in this file, for example
				// "E4267-03: ...", becomes its own CubeServerException.
				foreach( System.Text.RegularExpressions.Match match in new System.Text.RegularExpressions.Regex("\\w\\d{4}-\\d{2}\\:.*").Matches( responsetext ) )
					errors.Add( new CubeServerException( match.Value ) );

                // Builds an AggregateException only when more than one error was collected.
                error = 1 < errors.Count ? new System.AggregateException( errors ) : error;
                throw new CubeClientException("E4267-03: CUBE client HTTP request at " + Location.Quote() + " failed (" + (int)response.StatusCode + ").", error, responsetext );
			}


			R output;
			using( var stream = response.GetResponseStream() )
			{
				output = Serializer.DeserializeFromStream<R>(stream);
			}

			TraceIO("M4267-06: CUBE client ----> [" + output + "]:", output );

			return output;
		}

		/// <summary>
		/// Sends one binary message on a pooled socket and reads one reply, retrying once on
		/// IOException with a new socket.
		/// </summary>
		private async Task<R> TransactAPI_WS<Q, R>( string method, Q request)
        {
			ClientWebSocket socket = null;
			var retrycount = 0;
			var cancel = new CancellationTokenSource();
			// The token is created once outside the loop, so the 10-second limit covers both
			// attempts together.
			cancel.CancelAfter( TimeSpan.FromSeconds(10));
			R response;
			while( true )
            {
				try
				{
					socket = await AllocateWebSocketClient();

					TraceIO("M4557-04: CUBE client <---- " + method.PadRight( 16 ) + " using [" + socket + "]:", request );

					var sendbuffer = Serializer.SerializeToArray( request );

					// The whole request goes out as a single binary message with EndOfMessage set.
					await socket.SendAsync( new ArraySegment<byte>(sendbuffer), WebSocketMessageType.Binary, true, cancel.Token);

					using( var buffer = new MemoryStream() )
					{
						// A reply larger than 8192 bytes arrives in several receives, and each
						// chunk is appended until EndOfMessage.
						var receivebuffer = new byte[8192];
						WebSocketReceiveResult wrr;

						do
						{
							wrr = await socket.ReceiveAsync( new ArraySegment<byte>(receivebuffer), cancel.Token );
							switch( wrr.MessageType )
							{
								case WebSocketMessageType.Text:
								case WebSocketMessageType.Binary:
								break;

								// A close frame ends the call. Its description, when present,
								// becomes the inner CubeServerException.
								case WebSocketMessageType.Close:
								{
									var message = wrr.CloseStatusDescription;
									if( message != null )
										throw new CubeClientException("E4552-04: CUBE web-socket closed (" + wrr.CloseStatus + ").", new CubeServerException( message));
									else
										throw new CubeClientException("E4551-15: CUBE web-socket connection closed.");
								}

								default:
								throw new CubeClientException("M4551-14: CUBE web-socket message-type " + wrr.MessageType + " was unexpected.");
							}

							buffer.Write( receivebuffer, 0, wrr.Count );
						}
						while( !wrr.EndOfMessage );

						buffer.Position = 0;
						// Deserialized as object so that an ErrorIndication can be told apart from
						// the expected type R.
						var reply = Serializer.DeserializeFromStream<object>( buffer );

						if( reply is R okresponse )
						{
							response = okresponse;
						}
						else if( reply is ErrorIndication error )
						{
							Exception hosterror = ExceptionExtensions.ParseSummaryErrorMessage( null, error.ErrorMessage, null );
							throw new CubeClientException("E5143-07: CUBE method " + method + " failed:", hosterror );
						}
						else
							throw new CubeClientException("E5143-08: CUBE method " + method + " host response [" + reply + "] was not accepted.");
					}
					TraceIO("M4557-05: CUBE client ----> " + method, response );

					// Leaves the retry loop. The finally block still disposes the socket.
					break;
				}
				catch( Exception ex )
				{
					// retrycount++ < 1 is true only on the first failure (0 < 1), so at most one
					// retry happens. Exceptions that are not IOException, including the
					// CubeClientExceptions thrown above, fail at once.
					if( ex is IOException && (retrycount++ < 1) )
					{
						Warning( Verbose, "W4736-10: CUBE client " + Location.Quote() + " RETRY web-socket:", ex );
						// Setting socket to null keeps the finally block from disposing the same
						// socket again before the retry.
						socket?.Dispose();
						socket = null;
						continue;
					}
					throw new CubeClientException("E4552-03: CUBE client " + Location.Quote() + " transaction failed.", ex );
				}
				finally
				{
					// Each socket is disposed after its attempt, whether it succeeded or failed.
					socket?.Dispose();
				}
			}
			return response;
		}

		// ------------------------------------------ Connections Managment ---

		private Task<HttpWebRequest> AllocateRequest(string uri, string method)
			=> QueueEvent( new AllocateRequestEvent( uri, method ) ).Task;
		/// <summary>
		/// Ignores null, so callers can release in finally even when CreateRequest failed before a
		/// request existed.
		/// </summary>
		private void ReleaseRequest( HttpWebRequest request )
        {
			if( request != null )
				QueueEvent( new ReleaseRequestEvent(request));
        }

		/// <summary>
		/// Precondition: runs inside event processing while Running. Example with one slot and
		/// three waiters: the first gets a request and enters _active, and the rest wait for
		/// ProcessReleaseRequest. A creation error completes only that waiter and takes no slot.
		/// </summary>
		private void ScheduleWaiters()
		{
			Check( IsProcessing );
			Check( State is Running );

			// Parked connect waiters are queued again as events, so ProcessConnectWait, seeing
			// Running, completes them.
			_connectwaiters.Requeue( e => QueueEvent(e) );

			while( (_active.Count < this.NumberOfParallelRequests) && (0 < _waiters.Count) )
			{
				Exception error = null;

				var waiter = _waiters.Dequeue();
				try
				{
					waiter.Result = CreatePooledRequest(waiter);

					_active.Add(waiter.Result);
				}
				catch( Exception ex )
				{
					error = ex;
				}
				waiter.Complete(error);
			}
		}

		/// <summary>
		/// Completes all pending waiters with the error through DeferredCompletionWorker, outside
		/// the current event processing.
		/// </summary>
		private void FailWaiters( Exception error)
		{
			DeferredCompletionWorker.Instance.QueueWork( () => _waiters.Complete( error ) );
			DeferredCompletionWorker.Instance.QueueWork( () => _connectwaiters.Complete( error ) );
		}
		
		/// <summary>
		/// Base request shared by probes and pooled requests. The fixed ConnectionGroupName makes
		/// all clients share one connection group, and a null Proxy bypasses the system proxy.
		/// </summary>
		private HttpWebRequest CreateBasicRequest( string uri, string method )
        {
			var request = (HttpWebRequest)WebRequest.Create( uri );

			// reuse connection-pool with the same id ("CUBE")
			request.ConnectionGroupName = "CUBE";

			request.Method = method;

			// disable the machine proxy-server.
			request.Proxy = null;

			return request;
		}

		/// <summary>
		/// Adds credentials for the method chosen while connecting. None and Anonymous add nothing.
		/// The bearer value comes from _token, which CreateRequest refreshes first.
		/// </summary>
		private HttpWebRequest CreatePooledRequest( AllocateRequestEvent e )
        {
			var request = CreateBasicRequest(e.URI, e.Method);

			switch( _sauth )
            {
				case AuthStatus.Certificate:
				AddClientCertificates( request );
				break;

				case AuthStatus.AccessToken:
				request.Headers.Add( "Authorization", "Bearer " + _token?.access_token );
				break;
            }
			return request;
		}

		/// <summary>
		/// Adds certificates only when the collection holds at least one. Returns whether any were
		/// added.
		/// </summary>
		private bool AddClientCertificates( HttpWebRequest request )
		{
			bool clientcertsupplied = false;

			if( ClientCertificates is X509Certificate2Collection cc && cc.Cast<X509Certificate2>().FirstOrDefault() != null )
			{
				request.ClientCertificates.AddRange( cc);
				clientcertsupplied = true;
			}
			return clientcertsupplied;
		}

		/// <summary>
		/// Fetches a token only after the cached one has expired. The certificates are read before
		/// the await and handed to the token manager through the callback.
		/// </summary>
		private async Task<string> GetAccessToken()
        {
			if( _tokenexpires < DateTime.UtcNow )
            {
				var tokenrequest = new TokenRequest();
				tokenrequest.URI = LocationURI.ToString();
				tokenrequest.UserName = this.UserName;

				var certs = ClientCertificates;

				Trace(Verbose, "M4911-19: requesting access-token ...", Common.Log.GetStackTrace() );

				var token = await AccessTokenManager.AcquireTokenAsync( tokenrequest, ( l, u) => certs );

				CaptureAccessToken(token);
			}
			return _token?.access_token;
		}

		/// <summary>
		/// Keeps a 10-second margin on longer lifetimes: expires_in 3600 gives 3590 seconds and 31
		/// gives 21, while 30 or less is kept as is. A null token or value clears the cache, so the
		/// next call fetches again.
		/// </summary>
		private void CaptureAccessToken( AccessToken token )
        {
			if( token?.access_token != null)
            {
				var expires = token.expires_in;
				if( 30 < expires)
					expires -= 10;

				_token = token;
				_tokenexpires = DateTime.UtcNow.AddSeconds(expires);
			}
			else
            {
				_token = null;
				_tokenexpires = default;
			}
		}

		/// <summary>
		/// The numeric order matters, because ShouldUseAccessToken compares values.
		/// </summary>
		private enum AuthStatus
        {
			None        = 0x00,
			Certificate = 0x01,
			AccessToken = 0x02,
			Anonymous   = 0x03,
		}

		/// <summary>
		/// Runs in the background after Connecting is entered. It sends one OPTIONS probe per
		/// candidate method in order and picks the first whose response passes CheckOptionResponse.
		/// On TLS SecureChannelFailure it retries the whole pass once after 500 ms. The outcome
		/// always ends in a ConnectStatusEvent.
		/// </summary>
		private async void ConnectWork()
		{
			List<AuthStatus> authmethods = new List<AuthStatus>();
			List<Exception> errors = new List<Exception>();

			AuthStatus selected = AuthStatus.None;
			bool successful = false;
			Exception error = null;

			var retrycount = 0;
			int timeoutms = (int)ConnectTimeout.TotalMilliseconds;
			while( true )
			{
				error = null;
				try
				{
					authmethods = DetermineAuthMethods();
					foreach( var am in authmethods )
					{
						Trace( ShowConnect, "M4911-05: CUBE client " + Location.Quote() + " requesting OPTIONS interface version " + InterfaceVersion + " timeout " + timeoutms + "ms level [" + am + "] ...");

						HttpWebRequest request = CreateBasicRequest(LocationURI.ToString(), "OPTIONS");
						request.ReadWriteTimeout = timeoutms;
						request.Timeout = timeoutms;

						// non-standard, but recommended CORS protection
						request.Headers.Add( "X-CubeAPIVersion", InterfaceVersion );
						
						switch( am)
                        {
							case AuthStatus.Certificate:
							{
								var clientcertsupplied = AddClientCertificates( request );
							}
							break;

							case AuthStatus.AccessToken:
							{
								// May call the token manager before the probe is sent.
								var token = await AccessToken;
								request.Headers.Add( "Authorization", "Bearer " + token );
							}
							break;

							case AuthStatus.Anonymous:
							break;
                        }

						HttpWebResponse response;
						try
						{
							response = (HttpWebResponse)await request.GetResponseAsync();
						}
						catch( WebException owex ) when( owex.Status == WebExceptionStatus.ProtocolError )
						{
							// An HTTP error status, such as 401, is recorded and the next method
							// is tried. Other WebExceptions leave the loop through the outer
							// catch.
							errors.Add( TranslateException( owex, "OPTIONS" ) );
							continue;
						}
						using( response )
						if( CheckOptionResponse(response, am, errors) )
						{
							successful = true;
							selected = am;
							break;
						}
					}
					// Throws with all collected per-method errors combined into one.
					if( !successful )
						throw new CubeAuthenticationException("E4911-20: CUBE client authentication failed.", errors.CombineToOne());
				}
				catch( Exception ex )
				{
					error = ex.PruneToSignificant();
					string username = null;
					object certs = null;
					// Reading UserName or ClientCertificates can run lazy validation and throw.
					// Those failures are swallowed so the original connect error is what gets
					// logged.
					try
					{
						username = this.UserName;
						certs = ClientCertificates?.ToDebugString();
					}
					catch( Exception )
					{
					}
					Warning(ShowConnect || ShowWarnings, "E4911-07: CUBE client " + Location.Quote() + " connection failed [" + error.GetType().Name + "]:", "UserName: " + (username ?? "(not specified)"), certs, error );
				}

				// Only a WebException whose status is SecureChannelFailure is retried, and only
				// while retrycount is 0. Every other outcome ends the loop.
				if( (error is WebException wex) && (retrycount < 1) )
				{
					if( wex.Status != WebExceptionStatus.SecureChannelFailure )
						break;

					Warning( true, "R5073-23: CUBE client TLS failure, delay and retry ...");
					retrycount++;
					await Task.Delay(500);
				}
				else
					break;
			}

			if( error != null )
				error = new CubeConnectException("E5156-11: CUBE repository " + Location.Quote() + " connection failed [" + error.GetType().Name + "].", error);

			// notify the state machine of the connection status;
			// note: while the state is Connecting, all transaction requests will be
			// queued as waiters. if error == null, waiters will proceed; 
			// otherwise, they raise Error.
			QueueEvent( new CubeHttpClient.ConnectStatusEvent(error, selected) );
		}

		/// <summary>
		/// The server must echo the authenticated user name in X-Cube-UserName. It is compared
		/// exactly with the local name, or with "anonymous" when there is none. A missing or
		/// different name is recorded as an error and gives false.
		/// </summary>
		private bool CheckOptionResponse( HttpWebResponse response, AuthStatus am, List<Exception> errors )
        {
			bool result = false;

			// * supports other CORS techniques beside origin-header.
			// * provides greater insight if the user-name is not what
			//   the client expects.
			var srcusername = response.Headers["X-Cube-UserName"];
			var locusername = this.UserName ?? "anonymous";

			if( string.IsNullOrWhiteSpace(srcusername) )
				errors.Add(new CubeAuthenticationException( "W4910-15: CUBE authentication method [" + am + "] unsuccessful, missing username indication." ));

			else if( srcusername != locusername )
				errors.Add(new CubeAuthenticationException( "W4911-02: CUBE authentication method [" + am + "] unsuccessful, username mismatch (" + locusername + ", " + srcusername + ")." ));
			else
				result = true;

			return result;
		}

		/// <summary>
		/// Example: https with a credential tries Certificate then AccessToken. http with a
		/// credential tries only AccessToken. Either scheme without a credential uses Anonymous.
		/// Uri.Scheme is lower-case, so an upper-case "HTTPS" location still counts as secure.
		/// </summary>
		private List<AuthStatus> DetermineAuthMethods()
		{
			List<AuthStatus> result = new List<AuthStatus>();

			bool secure;
			switch( LocationURI.Scheme )
			{
				case "https":
				secure = true;
				break;
				default:
				secure = false;
				break;
			}
			if( secure )
			{
				if( Security != null )
				{
					result.Add( AuthStatus.Certificate );
					result.Add( AuthStatus.AccessToken );
				}
				else
					result.Add( AuthStatus.Anonymous );
			}
			else
			{
				// The hazard warning is logged on every call for a non-https location.
				Warning( true, "W4910-14: HAZARD: CUBE client unsecure connection to " + LocationURI.ToString().Quote() + "." );
				if( Security != null )
				{
					result.Add( AuthStatus.AccessToken );
				}
				else
					result.Add( AuthStatus.Anonymous );
			}


			return result;
		}


		/// <summary>
		/// returns a Task that completes when the connection has been successfully established.
		/// </summary>
		private Task ConnectionWait( )
			=> QueueEvent( new ConnectWaitEvent( ) ).Task;

		private async Task<ClientWebSocket> AllocateWebSocketClient()
        {
			// The pool receives the raw location, a token factory and the client certificates.
			var result = await WSPOOL.AllocateWebSocketClient(Location, () => GetAccessToken(), this.ClientCertificates );

			return result;
		}

		/// <summary>
		/// Opens a pooled socket, sends a NotificationControl that enables the instance, and hands
		/// the socket to a started listener. It does not wait on the connection state machine.
		/// </summary>
		public async Task<INotificationListener> CreateNotificationListener( string instance )
		{
			if( string.IsNullOrWhiteSpace(instance))
            {
				throw new ArgumentException("E4923-02: notification listener instance required.");
			}

			var socket = await AllocateWebSocketClient();

			var control = new NotificationControl();
			control.Instance = instance;
			control.Enable = true;

			byte[] content = Serializer.SerializeToArray( control);
			await socket.SendAsync( new ArraySegment<byte>(content), WebSocketMessageType.Binary, true, CancellationToken.None);

			CubeNotificationListener result = new CubeNotificationListener(socket);
			result.Start();

			return result;
		}

		// ---------------------------- StatefulObject Overrides & Internals ---

		protected override void OnEnterState( StatefulObject.StateBase snew )
		{
			base.OnEnterState(snew);
			// Connecting starts ConnectWork, Running hands out queued requests, and Failed or
			// Final completes every pending waiter with an error.
			if( snew is Connecting )
			{
				Task.Factory.StartNew( ConnectWork );
			}
			else if( base.State is Running)
			{
                ScheduleWaiters();
            }
            else if( base.State is Failed ef)
            {
				FailWaiters( ef.Error );
            }
			else if( base.State is Final)
            {
				FailWaiters(new System.ObjectDisposedException( "CubeHttpClient"));
			}
		}


		private class Connecting : StateBase
		{
			public Connecting()
            {
            }
		}

		private class Running : StateBase
        {
			public Running()
            {
            }
        }
		/// <summary>
		/// TimeEntered drives the 5-second rule in ProcessAllocateRequest and ProcessConnectWait.
		/// </summary>
		private class Failed : StateBase
        {
			public Exception Error
            {
				get;
            }
			public DateTime TimeEntered
            {
				get;
            }

			public Failed( Exception error)
            {
				Error = error;

				TimeEntered = DateTime.UtcNow;
            }
        }
		private class Closing : StateBase
        {
			public Closing()
            {
            }
        }

		/// <summary>
		/// Waitable event whose task yields the HttpWebRequest. It is completed by ScheduleWaiters
		/// or, with an error, by ProcessAllocateRequest and FailWaiters.
		/// </summary>
		private class AllocateRequestEvent : StatefulObject.WaitableEventTaskBase<HttpWebRequest>
		{
			public string URI
            {
				get;
            }
			public string Method
            {
				get;
            }
			public AllocateRequestEvent( string uri, string method)
            {
				URI = uri;
				Method = method;
            }
        }
		private class ReleaseRequestEvent : StatefulObject.EventBase
        {
			public HttpWebRequest Request
            {
				get;
            }
			public ReleaseRequestEvent( HttpWebRequest request )
            {
				Request = request;
            }
        }

		/// <summary>
		/// Carries the ConnectWork result. A null Error means SelectedMethod succeeded.
		/// </summary>
		private class ConnectStatusEvent : StatefulObject.EventBase
        {
			public Exception Error
            {
				get;
            }
			public AuthStatus SelectedMethod
            {
				get;
            }

			public ConnectStatusEvent( Exception error, AuthStatus selected )
            {
				Error = error;
				SelectedMethod = selected;
            }
        }
		/// <summary>
		/// ConnectionWait exposes this event as a plain Task, so only its completion or error is
		/// observed.
		/// </summary>
		private class ConnectWaitEvent : StatefulObject.WaitableEventTaskBase<int>
        {
			public ConnectWaitEvent()
            {
            }
        }
		/// <summary>
		/// Connection starts lazily: the first allocate or wait event moves Initial to Connecting.
		/// </summary>
		private void Initialize()
        {
            if( State is Initial )
            {
				SetState( new Connecting());
			}
        }

		/// <summary>
		/// Queues the request while Connecting or Running. In Failed it reuses the stored error
		/// unless that failure is over 5 seconds old, in which case it reconnects. For example, a
		/// failure at t=0 rejects a request at t=3, and a request at t=6 starts a new connection.
		/// Other states reject with ObjectDisposedException.
		/// </summary>
		private void ProcessAllocateRequest( AllocateRequestEvent e )
        {
			bool queued = false;
			Exception error = null;

			try
			{
                Initialize();

                if ( State is Connecting )
				{
                    queued = _waiters.Enqueue(e);
				}
				else if( State is Running)
                {
					queued = _waiters.Enqueue(e);
					ScheduleWaiters();
				}
				else if( State is Failed ef )
				{
					// a failure older than 5 seconds should not prevent
					// another connect attempt.
					if( ef.TimeEntered.AddSeconds(5) < DateTime.UtcNow )
					{
						SetState(new Connecting());

						queued = _waiters.Enqueue(e);
					}
					else
					{
						error = ef.Error;
					}
				}
				else
					throw new System.ObjectDisposedException( "CubeHttpClient");
			}
			catch( Exception ex )
			{
				error = ex;
			}

			// Anything not queued is completed here, carrying the error if there is one.
			if( !queued)
				e.Complete( error );
		}

		private void ProcessReleaseRequest( ReleaseRequestEvent e )
        {
			// Unknown or repeated releases find nothing to remove and change nothing.
			if( _active.Remove( e.Request ) )
			{
				if( State is Running )
				{
					ScheduleWaiters();
				}
			}
        }

		/// <summary>
		/// A status arriving outside Connecting is only reported. _sauth is set before entering
		/// Running, so requests handed out on entry carry the chosen credentials.
		/// </summary>
		private void ProcessConnectStatus(ConnectStatusEvent e)
        {
			if( State is Connecting)
            {
				if( e.Error == null )
				{
					_sauth = e.SelectedMethod;
					SetState( new Running() );
				}
				else
					SetState( new Failed(e.Error) );
			}
			else
				ReportUnhandledEvent(e);
		}
		/// <summary>
		/// While Running the event is neither queued nor errored, so the wait completes at once.
		/// </summary>
		private void ProcessConnectWait( ConnectWaitEvent e )
		{
			bool queued = false;
			Exception error = null;
			try
			{
				Initialize();

				if( State is Connecting )
					queued = _connectwaiters.Enqueue(e);

				else if( State is Running)
				{
				}
				else if( State is Failed f)
				{
					// a failure older than 5 seconds should not prevent
					// another connect attempt.
					if( f.TimeEntered.AddSeconds(5) < DateTime.UtcNow )
					{
						SetState(new Connecting());

						queued = _connectwaiters.Enqueue(e);
					}
					else
						error = f.Error;
				}
				else
					throw new InvalidOperationException("E5137-07: can not transact in state [" + State + "].");
			}
			catch( Exception ex )
			{
				error = ex;
			}
			if( !queued)
				e.Complete(error);
		}


		private async Task<HttpWebRequest> CreateRequest(string method, NameValueCollection queryparams = null, string urisuffix = null)
        {
			var uri = LocationURI;

			if( queryparams != null )
            {
				urisuffix = urisuffix + "?" + Common.UriConverter.EncodeQueryString( queryparams );
			}
			if( !string.IsNullOrWhiteSpace(urisuffix ) )
				uri = new Uri( uri, urisuffix );

			if( _sauth == AuthStatus.AccessToken )
				await GetAccessToken();

			var result = await AllocateRequest(uri.ToString(), method);
			result.Method = method;
			return result;
		}
		/// <summary>
		/// AccessToken (2) and Anonymous (3) exceed Certificate (1), so both return true.
		/// </summary>
		private bool ShouldUseAccessToken()
			=> _sauth > AuthStatus.Certificate;

		/// <summary>
		/// Prefers the server's message and falls back to the error code. AccessDenied becomes
		/// CubeAccessException, and every other code becomes CubeClientException.
		/// </summary>
		private Exception ConvertToException(AttachResult result)
		{
			Exception error;

			string message = result.ErrorMessage ?? ("E4923-05: CUBE attach error code " + result.ErrorCode + ".");
			switch( result.ErrorCode)
			{
				case ErrorStatusCode.AccessDenied:
				error = new CubeAccessException( message );
				break;

				default:
				error = new CubeClientException(message);
				break;
			}
			return error;
		}
	}
}
