/*
 * Runs one accepted TCP connection as a server-side HTTP/1.1 loop. It negotiates TLS when the
 * certificate allows it, then repeatedly reads a request header and builds HttpRequest5262 and
 * HttpResponse5262 from it. Each request waits until TriggerExecute is called after it is queued
 * with Info, then runs the mapped asynchronous handler and finishes the response. Request body
 * bytes the handler did not read are discarded so the next request starts in the right place. A
 * handler may hand the stream to a raw socket service, and HTTP resumes once that service calls
 * Close.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Common;
using Communication.Interfaces.HTTP;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Implementation;
using IHttpAsyncHandler = Communication.Interfaces.IHttpAsyncHandler;

namespace Communication.Server.HTTP.X5262;

/// <summary>
/// Implements an HTTP connection context that services the server side of the communication: request/response.
/// </summary>

internal class HttpContext5262 : HttpContextLocal, IRawSocketContext
{
	/// <summary>Create local context instance.</summary>
	/// <param name="server">Server object (from which this context was created).</param>
	/// <param name="info">Reference to server info about incoming connection.</param>
	/// <param name="client">Underlying connection through which communication is conducted.</param>

	public HttpContext5262(HttpServer server, HttpServerClientInfo info, TcpClient client)
	{
		S = server;
		Client = client;
		ID = ObjectNumberFactory.GetNextID();
		Info = info;
	}

	public    override long              BytesReceived	{ get { throw new NotImplementedException(); } }
	public    override long              BytesSent		{ get { throw new NotImplementedException(); } }
	public    override TcpClient         Client			{ get; }
	/// <summary>
	/// Read from the underlying socket each time it is accessed.
	/// </summary>
	public    override EndPoint          ClientIP		{ get { return Client.Client.RemoteEndPoint; } }
	public    override int               ID				{ get; }
	public    override EndPoint          ServerIP		{ get { throw new NotImplementedException(); } }
	public    override DateTime          StartTime		{ get { throw new NotImplementedException(); } }
	public    override long              InputBytes		{ get { throw new NotImplementedException(); } }
	public    override long              OutputBytes		{ get { throw new NotImplementedException(); } }

	internal  override HttpServer        S { get; }
	public    override HttpServerUtilityBase Server { get { return S; } }
	/// <summary>
	/// Also chooses the https: or http: scheme in HttpRequest5262.GetRequestUrl when no forwarded
	/// scheme is used.
	/// </summary>
	public    override bool              IsSecure		{ get { return S.ServerCertificate != null; } }

	public    override HttpRequestBase   Request   => _request;
	public    override HttpResponseBase  Response  => _response;

	public HttpServerClientInfo Info { get; }

	public override string ToString()
		=> "HttpContext("+ID+")";

	/// <summary>
	/// Logs only when the condition holds, so callers pass their ShowIO/ShowHeaders switches; the
	/// header puts this context's ToString text left-aligned in a 30-character column.
	/// </summary>
	internal void Trace(bool condition, LogSeverity severity, string message, params object[] data)
	{
		if (condition)
		{
			Log
				.Create(severity)
				.WithHeader("[{0,-30}] {1}", this, message)
				.WithData(data)
				.Submit();
		}
	}

	/// <summary>
	/// Execute is async void, so Start returns at the first awaited step while the connection keeps
	/// running; request loop failures are logged inside Execute, not reported to the caller.
	/// </summary>
	public override void Start()
		=> Execute();

	public override void Close()
	{ }

	/// <summary>
	/// Does nothing before the first request is queued; calling it again on an already completed
	/// source throws InvalidOperationException, so each queued request must be triggered exactly
	/// once.
	/// </summary>
	internal override void TriggerExecute()
		=>_triggerexecute?.SetResult(0);

	private async void Execute()
	{
		try
		{
			// All request reads and response writes go through IO, which the TLS step below may
			// replace.
			_io	= Client.GetStream();

			// TLS runs only when the certificate is an X509Certificate2; the SslStream replaces
			// _io before any HTTP bytes are read.
			if (S.ServerCertificate is X509Certificate2 servercert)
			{
				_io = await SecurityHandshake(servercert);
			}

			// There is no break: each pass serves one request, and the loop ends only through an
			// exception, such as the peer closing the stream while the next header is awaited.
			while (true)
			{
				// read until header is complete (\r\n\r\n)

				MemoryStream input = await ReadUntilDoubleCRLFAsync(IO);

				( _request , _response ) = ParseRequestHeader(input);

				Trace(ShowHeaders || ShowIO , LogSeverity.Report, "M5262-01: HTTP ====> " + _request.HttpMethod + " " + _request.Path, _request.Headers.ToDebugString(), HexDump.Convert(input));

				// ProcessRequest catches handler failures itself, so a failing handler still
				// reaches the completed event and a finished response.
				Info.ReportContext(this, HttpServerClientEvent.ExecuteRun);

				await ProcessRequest();

				Info.ReportContext(this, HttpServerClientEvent.ExecuteCompleted);

				// Sends what the handler left pending: headers plus the buffered body, or the
				// terminating zero-length chunk for chunked output.
				await _response.OnHandlerCompleted();

				// Flushed before the body drain below, so the client has the whole response even
				// while the rest of the request is still being read.
				await IO.FlushAsync();

				// What the handler left unread of the request's body is skipped, so the next
				// request starts after it.
				await _request.InputStream.CopyToAsync(Stream.Null);

				// SwitchToRawMode only records the service. It is started here after the response
				// is out, and the loop waits for IRawSocketContext.Close before reading another
				// header from the same stream.
				if (_rsservice != null)
				{
					_rawserviceclosed	= new TaskCompletionSource<int>();
					_rsservice.Start(this, _rsparam);
					await _rawserviceclosed.Task;
					_rsservice			= null;
				}
			}
		}
		catch (Exception e)
		{
			// Every way out of the loop arrives here, including an ordinary disconnect, which
			// surfaces as an IOException from ReadUntilDoubleCRLFAsync.
			Trace(true, LogSeverity.Error, "E5262-05: HTTP context processing failed:\n" + e.ToSummaryString(), e);
		}
		finally
		{
			// Clearing _io makes IRawSocketContext.IsConnected report false; the Closed event is
			// reported after the client is disposed.
			_io?.Close();
			_io = null;
			Client.Dispose();
			Info.ReportContext(this, HttpServerClientEvent.Closed);
		}

		Trace(true, LogSeverity.Report, "M5262-15: context terminates.");
	}
	
	/// <summary>
	/// Authenticates as server without asking for a client certificate and without revocation
	/// checks; a failed handshake throws and ends the connection through Execute's catch.
	/// </summary>
	private async Task<Stream> SecurityHandshake(X509Certificate2 servercert)
	{
		SslStream ssl = new SslStream(_io);

		await ssl.AuthenticateAsServerAsync(servercert, false, false);

		return ssl;
	}

	private async Task ProcessRequest()
	{
		try
		{
			// A fresh completion source for each request; the request goes on only after
			// Info.QueueExecute has received this context and TriggerExecute is called, so
			// execution order is decided outside this class.
			_triggerexecute	= new TaskCompletionSource<int>();
			Info.QueueExecute(this);
			await _triggerexecute.Task;
			// The lookup uses the undecoded RawUrl, query string included.
			_handler	= S.GetHandler(this, Request.RawUrl);
			await InvokeHandler(_handler);
		}
		catch (Exception e)
		{
			// Any failure, whether in lookup, from a handler without the async interface, or in
			// the handler itself, becomes a status code; Execute still finishes the response
			// afterwards.
			_response.StatusCode = HttpStatusConverter.GetExceptionHttpStatus(e);
			// The body is the server's error page, as the other contexts write it; without one
			// the status goes out alone.
			try
			{
				// Skipped once headers are on the wire, as with unbuffered output; the page is
				// written through OutputStream like handler output.
				if (!_response.HeadersWritten && S.ResponseFormatter is Communication.Interfaces.IHttpResponseFormatter formatter)
				{
					_response.ContentType = "text/html";
					formatter.ResultToHttpResponse(_response.OutputStream, _response.Status, e);
				}
			}
			catch (Exception x)
			{
				// A failing error page is only logged, so Execute carries on with its completion
				// steps.
				Trace(true, LogSeverity.Warning, "W2075-05: HTTP error page for [" + e.GetType().Name + "] failed:\n" + x.ToSummaryString(), x);
			}
		}
	}

	/// <summary>
	/// Invoke the handler using a legacy async pattern, wrapping it in a TaskCompletionSource.
	/// </summary>
	/// <exception cref="NotSupportedException"></exception>
	private async Task InvokeHandler(IHttpHandlerWrapper handler)
	{
		// Only IHttpAsyncHandler implementations run; anything else, including a null lookup
		// result, reaches the NotSupportedException below.
		if (handler is IHttpAsyncHandler asynchandler)
		{
			await WrapAsyncHandler(asynchandler, this);
			return;
		}

		throw new NotSupportedException("E5262-04: handler [" + handler?.ToString() + "] was not supported.");
	}

	private static Task WrapAsyncHandler(IHttpAsyncHandler handler, HttpContextBase context)
	{
		// RunContinuationsAsynchronously keeps the awaiting request loop from running inline on
		// the thread that invokes the handler's callback.
		var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

		// TrySet is used because either this callback or the catch below may complete the task;
		// whichever comes first wins.
		AsyncCallback c = ar =>
		{
			try
			{
				handler.EndProcessRequest(ar);
				tcs.TrySetResult(null);
			}
			catch (Exception ex)
			{
				tcs.TrySetException(ex);
			}
		};

		try
		{
			// A synchronous throw from BeginProcessRequest becomes a faulted task, so the caller
			// sees a single failure path.
			handler.BeginProcessRequest(context, c, null);
		}
		catch (Exception ex)
		{
			tcs.TrySetException(ex);
		}

		Task d = tcs.Task;

		return d;
	}

	private (HttpRequest5262, HttpResponse5262) ParseRequestHeader(MemoryStream headerStream)
	{
		headerStream.Position	= 0;
		// The buffer still ends with the blank line, so the split leaves empty trailing entries
		// and the header loop stops at the first one.
		string headerraw		= Encoding.ASCII.GetString(headerStream.ToArray());
		string[] lines			= headerraw.Split(new[] { "\r\n" }, StringSplitOptions.None);

		// Split never returns an empty array, so this rejects a blank first line; a header of
		// exactly CR LF CR LF fails here.
		if (lines.Length == 0 || string.IsNullOrWhiteSpace(lines[0])) throw new  InvalidOperationException("E5262-02: missing HTTP request line.");

		string requestline		= lines[0];
		var parts				= requestline.Split(' ');
		// Split on single spaces: "GET /a HTTP/1.1" gives method, path and version; fewer than
		// three parts is rejected, and parts beyond the third are ignored.
		if (parts.Length < 3 )  throw new InvalidOperationException("E5262-03: malformed HTTP request line.");

		string method			= parts[0];
		string path				= parts[1];
		string version			= parts[2];
		NameValueCollection h	= new NameValueCollection();

		for (int i = 1; i < lines.Length; i++)
		{
			var line		= lines[i];

			if (line.Length == 0)
			{
				break; // end of headers
			}

			int	colon		= line.IndexOf(':');
			// Lines with no colon, or with the colon first, are skipped rather than rejected.
			if (colon <= 0) continue;

			string name		= line.Substring(0, colon).Trim();
			string val		= line.Substring(colon + 1).Trim();

			// Add keeps repeated header names; reading such a name back from a NameValueCollection
			// joins the values with commas.
			h.Add(name, val);
		}

		// Server variables come from the socket, not from the request text.
		NameValueCollection servervariables = PopulateServerVariables();

		HttpRequest5262		rq	= new HttpRequest5262(this, method, path, version, h, servervariables);
		HttpResponse5262	rs	= new HttpResponse5262(rq);

		return (rq, rs);
	}

	/// <summary>
	/// Reads one byte per call so nothing past the header's blank line is consumed; the body stays
	/// on the stream for the reader HttpRequest5262 creates.
	/// </summary>
	public async Task<MemoryStream> ReadUntilDoubleCRLFAsync(Stream stream)
	{
		MemoryStream  result	= new MemoryStream();
		int           state		= 0; // 0: none, 1: '\r' seen, 2: '\r\n' seen, 3: '\r\n\r' seen
		bool          loop		= true;
		byte[]        one		= new byte[1];

		do
		{
			int read			= await stream.ReadAsync(one, 0, 1);
			// A peer closing before a full header arrives ends the request loop through this
			// exception.
			if (read == 0)      throw new IOException("E5256-08: connection closed by peer.");

			// Checked before each byte is stored, so at most MaxHeaderBytes (65536) bytes are
			// accepted, terminator included.
			if (result.Length >= MaxHeaderBytes) throw new IOException("E5262-06: request header exceeds maximum size.");

			byte b				= one[0];
			result				.WriteByte(b);

			switch (state)
			{
			// Example: CR CR LF CR LF goes 0 to 1, stays 1 on the second CR, then 2, 3 and ends;
			// any unexpected byte drops back to 0.
			case 0:  state		= (b == (byte) '\r') ? 1 : 0; break;
			case 1:  state		= (b == (byte) '\n') ? 2 : (b == (byte)'\r') ? 1 : 0; break;
			case 2:  state		= (b == (byte) '\r') ? 3 : 0; break;
			// A CR at this point does not start a new sequence, so CR LF CR CR LF keeps reading.
			case 3:  if (b == (byte) '\n') { loop = false; } state = 0; break;
			}
		}
		while (loop);

		result.Position = 0;

		return result;
	}

	private NameValueCollection PopulateServerVariables()
	{
		NameValueCollection result = new ();

		// Without a socket or with non-IP endpoints the collection stays empty or partial; the
		// possible keys are SERVER_PORT, LOCAL_ADDR, REMOTE_ADDR and REMOTE_PORT.
		var s		= Client?.Client;

		if (s != null)
		{
			// Populate NameValueCollection with local endpoint info
			if (s.LocalEndPoint is IPEndPoint localEndPoint)
			{
				result.Add("SERVER_PORT", localEndPoint.Port.ToString());
				result.Add("LOCAL_ADDR", localEndPoint.Address.ToString());
			}

			// Populate NameValueCollection with remote endpoint info
			if (s.RemoteEndPoint is IPEndPoint remoteEndPoint)
			{
				result.Add("REMOTE_ADDR", remoteEndPoint.Address.ToString());
				result.Add("REMOTE_PORT", remoteEndPoint.Port.ToString());
			}
		}

		return result;
	}

	#region IRawSocketContext

	/// <summary>
	/// Completes at once. Execute starts the service only after the current response is finished
	/// and flushed. A second call before then replaces the earlier service.
	/// </summary>
	Task IRawSocketContext.SwitchToRawMode(IRawSocketService ws, object rsparam)
	{
		_rsservice		= ws;
		_rsparam		= rsparam;

		return Task.FromResult(0);
	}

	void IRawSocketContext.SetTimeout(object key, double timeout, Action callback)
		=> Trace(true, LogSeverity.Information, "@SetTimeout");

	void IRawSocketContext.ClearTimeout(object key)
		=> Trace(true, LogSeverity.Information, "@ClearTimeout");

	void IRawSocketContext.ExtendSession()
		=> Trace(true, LogSeverity.Information, "@ExtendSession");

	void IRawSocketContext.Close()
	{
		Trace(true, LogSeverity.Information, "@Close");
		// Needs a raw service already started by Execute, otherwise _rawserviceclosed is null.
		// Completing it resumes the HTTP loop, and a second Close on the same source throws
		// because SetResult completes it only once.
		_rawserviceclosed!.SetResult(0);
	}

	#endregion

	/// <summary>
	/// True until Execute's cleanup clears _io.
	/// </summary>
	bool  IRawSocketContext.IsConnected { get { return IO != null; } }

	Stream  IRawSocketContext.Socket { get { return IO; } }

	internal Stream IO => _io;

	/// <summary>
	/// Cap on request line plus headers, enforced in ReadUntilDoubleCRLFAsync.
	/// </summary>
	private const int                   MaxHeaderBytes = 64 * 1024;

	private HttpRequest5262             _request;
	private HttpResponse5262            _response;
	/// <summary>
	/// Recreated for each request in ProcessRequest and completed by TriggerExecute.
	/// </summary>
	private TaskCompletionSource<int>?  _triggerexecute;
	/// <summary>
	/// Recreated for each raw-mode session in Execute and completed by IRawSocketContext.Close.
	/// </summary>
	private TaskCompletionSource<int>?  _rawserviceclosed;
	private IHttpHandlerWrapper         _handler;
	private Stream?                     _io;
	/// <summary>
	/// Set by SwitchToRawMode and cleared by Execute once the raw service has closed.
	/// </summary>
	private IRawSocketService?          _rsservice;
	private object?                     _rsparam;
}
