using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Statistics;
using Communication.Diagnostics;
using Communication.Monitoring;

namespace Communication.Client.WebSocket
{
    /// <summary>
    /// Implements a web socket connection in the role as a client.
    /// </summary>
    /// <remarks>
    /// </remarks>
    public class ClientWebSocket : IDisposable
    {
        #region Private

        /// <summary>
        /// Shared by all instances; each timeout is keyed by the instance, so Cleanup cancels only
        /// its own.
        /// </summary>
        private static TimerScheduler Timers = new TimerScheduler();
        /// <summary>
        /// Incremented atomically so that IDs stay unique when clients are created on several
        /// threads.
        /// </summary>
        private static int _idseed;

		#endregion


		#region Public

        /// <summary>
        /// Gets the intrinsic object identifier of this instance.
        /// </summary>
		public int ID { get; }

        /// <summary>
        /// Websocket connect parameters.
        /// </summary>
        public WebSocketConnectParameters Parameters { get; }

        /// <summary>
        /// Access token of connection.
        /// </summary>
        public string AccessToken
            => Parameters.AccessToken;

        #endregion


		#region Protected

        /// <summary>
        /// Uses the process-wide callback of ServicePointManager, not
        /// Parameters.CertificateValidator; override this property to validate per connection.
        /// </summary>
        protected virtual RemoteCertificateValidationCallback CertificateValidator
            => ServicePointManager.ServerCertificateValidationCallback;

        /// <summary>
        /// TCP client used to access the server.
        /// </summary>
        protected TcpClient Client { get; private set; }

        /// <summary>
        /// Underlying IO stream and a wrapper for optional TLS protection.
        /// </summary>
        protected Stream IO { get; private set; }

        /// <summary>
        /// Underlying IO stream handling web-socket frame structured data.
        /// </summary>
        private WebSocketWriteFrameBuffer WriteBuffer { get; }

        /// <summary>
        /// Underlying IO stream handling web-socket frame structured data.
        /// </summary>
        private WebSocketReadFrameBuffer ReadBuffer { get; }

        /// <summary>
        /// Locally generated Sec-Key for identifying valid response from a server.
        /// </summary>
        private string SecKey { get; }

        /// <summary>
        /// State of the client websocket connection.
        /// </summary>
        public WebSocketState State { get; private set; }

        /// <summary>
        /// Value indicating whether the client websocket is connected to the remote host.
        /// </summary>
        public bool IsConnected
            => (State == WebSocketState.Open);

        /// <summary>
        /// Value indicating whether client certificates are offered to the service/owner.
        /// </summary>
        protected bool HasCertificates
            => 0 < (Parameters.Certificates?.Count ?? 0);

        /// <summary>
        /// Contains the selected client certificate used for identification
        /// when connecting to whatever service (owner) we are attempting 
        /// to access.
        /// </summary>
        /// <remarks>
        /// This property is a hack. It goes against all sane project
        /// architecture and development practices.</remarks>
        protected X509Certificate2 SelectedClientCertificate { get; private set; }

        /// <summary>
        /// Value indicating whether user is authenticated using offered client 
        /// certificates with the remote server.
        /// </summary>
        protected bool IsClientAuthenticated { get; private set; }

        /// <summary>
        /// Error from exception IO while connected or receiving data.
        /// </summary>
        protected Exception Error { get; private set; }

        /// <summary>
        /// Value indicating whether this instance was disposed or not.
        /// </summary>
        protected bool WasDisposed { get; private set; }

        #endregion


		#region Private

		/// <summary>
		/// Protocol sends queue.
		/// </summary>
        private readonly Queue<Frame> _sendqueue;

		/// <summary>
		/// Set while a SendFlush runs; guarded by the lock on _sendqueue.
		/// </summary>
        private bool _sending;

        /// <summary>
        /// Parsed URI of line #1 ...
        /// </summary>
        private readonly Lazy<Uri> _uri;

        #endregion


        public ClientWebSocket(WebSocketConnectParameters parameters)
        {
            // The IDs start at 1 and appear in ToString and in the connection log lines.
            ID = Interlocked.Increment(ref _idseed);
            Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            WriteBuffer = new WebSocketWriteFrameBuffer(true);
            ReadBuffer = new WebSocketReadFrameBuffer();

            // 16 random bytes, sent base64 encoded as Sec-WebSocket-Key; CheckSecAccept later
            // checks the server's Accept header against this key.
            var guid = new byte[16];
            RandomNumberGenerator.Create().GetBytes(guid);
            SecKey = Convert.ToBase64String(guid);

            _sendqueue = new Queue<Frame>();
            // Lazy, so a malformed Location throws when URI is first read, not in the constructor.
            _uri = new Lazy<Uri>(() => new Uri(Parameters.Location));
        }

        protected Uri URI
            => _uri.Value;

        protected bool ShowIO
            => ClassTrace.IsTraceEnabled(typeof(WebSocketClientIOTraceFlag));

        protected bool ShowLowIO
            => ClassTrace.IsTraceEnabled(typeof(WebSocketClientLowIOTraceFlag));

        protected bool ShowSetup
            => ClassTrace.IsTraceEnabled(typeof(WebSocketClientSetupTraceFlag));

        /// <summary>
        /// Tests the Setup flag rather than a flag of its own, so errors also show whenever setup
        /// tracing is on.
        /// </summary>
        protected bool ShowErrors
            => ShowIO || ClassTrace.IsTraceEnabled(typeof(WebSocketClientSetupTraceFlag));

        protected bool ShowSummary
            => ShowSetup;


        /// <summary>
        /// Formats this instance as a readable string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
            => GetType().Name + "(" + ID + ")";

        /// <summary>
        /// Removed from non-DEBUG builds together with its argument expressions, so those arguments
        /// must have no side effects.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Trace(condition, LogSeverity.Trace, message, data);
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }


        /// <summary>
        /// Closes the connection and disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposal works only through the transition to Closed, which runs OnEnterClosed and so
        /// Cleanup. WasDisposed is never set here, so a second call returns early only because the
        /// state is already Closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!WasDisposed)
            {
                if (State != WebSocketState.Closed)
                {
                    SetState(WebSocketState.Closed);
                }
            }
        }

        /// <summary>
        /// Cleans up resource associated with the network connection.
        /// </summary>
        protected virtual void Cleanup()
        {
            // Cancels the pong timer before the stream is disposed, so that a late tick does not
            // queue a pong onto a closed stream.
            Trace(ShowSetup, "M4557-11: cleanup ...");

            Timers.CancelTimeout(this);

            IO?.Dispose();
            Client?.Dispose();

            ReadBuffer.Dispose();
            WriteBuffer.Dispose();
        }

        /// <summary>
        /// Set new operational state.
        /// </summary>
        /// <param name="snew"></param>
        private void SetState(WebSocketState snew)
        {
            // Repeating the current state does nothing, so the entry actions, Cleanup above all,
            // run once per transition.
            if (State != snew)
            {
                Trace(ShowSetup, "M4556-58: state [" + State + "] -> [" + snew + "] ...");

                State = snew;

                switch (snew)
                {
                    case WebSocketState.Connecting:
                        {
                            // Initial state when a connection is attempted.

                            SelectedClientCertificate = null;
                            IsClientAuthenticated = false;
                        }
                        break;

                    case WebSocketState.Open:
                        {
                            // State when a connection has been established.

                            OnEnterOpen();
                        }
                        break;

                    case WebSocketState.Closed:
                        {
                            // Final state when a connection is terminated. Frames still queued
                            // fail, so their senders do not wait forever.

                            foreach (var frame in _sendqueue.ToArray())
                            {
                                frame.SetFailed(new WebSocketException("E4557-03: web-socket client is closed."));
                            }
                            _sendqueue.Clear();

                            OnEnterClosed();
                        }
                        break;
                }
            }
        }

        private void OnEnterOpen()
        {
            // Frames queued while Connecting found no SendFlush able to send them; start one now.
            SendStart();

            if (ShowSummary)
            {
                Log.Create(LogSeverity.Information)
                    .WithHeader("M4737-08: web-socket connection #" + ID + " to " + (URI.Host + ":" + URI.Port).Quote() + " established.")
                    .Submit();
            }
        }

        protected virtual void OnEnterClosed()
        {
            if (ShowSummary)
            {
                // An Error recorded earlier by send or receive decides whether the close is logged
                // as closed or as failed.
                Log.Create(Error == null ? LogSeverity.Debug : LogSeverity.Error)
                    .WithHeader("M4737-09: web-socket connection #" + ID + " to " + (URI.Host + ":" + URI.Port).Quote() + " " + (Error == null ? "closed" : "failed") + ".")
                    .Submit();
            }

            Cleanup();
        }


        /// <summary>
        /// Connects the client to the server.
        /// </summary>
        /// <returns></returns>
        public async Task ConnectAsync()
        {
            TcpClient client = null;
            SslStream sslStream = null;
            Stream io = null;

            // Connecting clears the certificate state from any earlier attempt.
            SetState(WebSocketState.Connecting);

            var perfe = new PerformanceEvent("Communication.Client.WebSocket.Connect");
            try
            {
                // Parses Location again here rather than using the lazy URI; both read the same
                // string.
                var uri = new Uri(Parameters.Location);

                // Create new TCP/IP client...
                client = new TcpClient();
                client.NoDelay = true;
                client.SendTimeout = 5000;
                client.ReceiveTimeout = 10000;

                Trace(ShowSetup, "Q5115-04: WS connect " + uri + " ...");

                /*
				 * Connect to the remote host ...
				 */
                var connect = client.ConnectAsync(uri.Host, uri.Port);
                // A 7-second connect limit. On timeout the pending connect is abandoned and the
                // client is disposed in finally.
                var timeout = Task.Delay(TimeSpan.FromSeconds(7));
                await Task.WhenAny(connect, timeout);

                if (connect.IsCompleted)
                {
                    // Do we have an undelivered error ...
                    Exception error = connect.Exception;
                    if (error != null)
                    {
                        // connect has completed here, so Exception holds an AggregateException
                        // with the real cause when the connect faulted.
                        error = error.PruneToSignificant();
                        throw new WebSocketException("E4641-01: web-socket connection failed:",
                                error);
                    }
                }
                else
                {
                    throw new TimeoutException("E4639-05: web-socket connect timeout.");
                }

                /*
				 * Get the story network stream and optionally wrap it with SSL/TLS ...
				 */
                io = client.GetStream();

                switch (uri.Scheme)
                {
                    case "https":
                    case "wss":
                        {
                            sslStream = new SslStream
                            (
                                io, leaveInnerStreamOpen: false,
                                userCertificateValidationCallback: CertificateValidator,
                                userCertificateSelectionCallback: SelectClientCertificate
                            );

                            X509Certificate2Collection certs = null;
                            if (HasCertificates)
                            {
                                certs = new X509Certificate2Collection(Parameters.Certificates);
                            }

                            Trace(ShowSetup, "R4736-07: WS connect " + uri + " using TLS was given "
                                + (Parameters.Certificates?.Count ?? 0) + " client certificate(s).");

                            // Revocation is not checked. The selected client certificate is
                            // recorded by SelectClientCertificate during this call.
                            await (sslStream).AuthenticateAsClientAsync(uri.Host, certs, checkCertificateRevocation: false);

                            IsClientAuthenticated = sslStream.IsMutuallyAuthenticated;
                            if (!IsClientAuthenticated && SelectedClientCertificate != null)
                            {
                                Warning(condition: true, "W4736-08: WS client certificate presented but not accepted.");
                            }

                            io = sslStream;
                        }
                        break;

                    case "http":
                    case "ws":
                        {
                            // Leave as is (no shielding).
                        }
                        break;

                    default:
                        {
                            // Should never happen, because we're not supposed to be here in the first place.

                            throw new NotSupportedException("E4556-05: web-socket scheme " + uri.Scheme.Quote() + " was not supported.");
                        }
                }

                // We have successfully connected to the remote host ...
                Client = client;
                IO = io;

                // Keep the underlying network resources open ...
                client = null;
                sslStream = null;
                io = null;

                /*
				 * Initialize, authenticate and open a web-socket connection with the remote endpoint ...
				 */
                const int MaximumRetryHttpUpgrade = 1;
                // At most two attempts (retry 0 and 1). After the last one the loop leaves even
                // when the result is false, and the state then becomes Open all the same.
                for (int retry = 0; ; retry++)
                {
                    var content = await CreateHttpUpgradeRequest();
                    await WriteIO(content);
                    var success = await ReadHttpUpgradeResponse();
                    if (success || retry >= MaximumRetryHttpUpgrade)
                    {
                        break;
                    }
                }

                // Open must be set before the pong timer starts, because each tick and SendFlush
                // run only while the state is Open.
                SetState(WebSocketState.Open);

                SchedulePongTimer();

                // Report returns true only for events that should be logged, so a recovery line
                // appears only after earlier failures.
                if (CommunicationMonitor.Report(CommunicationMonitorEventCode.ConnectRetryRecovered, "WS", Parameters.Location, Parameters.UserName))
                {
                    Trace(condition: true, "Q5115-05: WS connect " + Parameters.Location + " recovered.");
                }

                perfe.AddEventKey("Communication.Client.WebSocket.Connect.Success");
            }
            catch (Exception error)
            {
                error = error.PruneToSignificant();

                perfe.AddEventKey("Communication.Client.WebSocket.Connect.Failed");
                if (CommunicationMonitor.Report(CommunicationMonitorEventCode.ConnectRetryFailed, "WS", Parameters.Location, Parameters.UserName))
                {
                    Warning(ShowErrors, "W4923-12: WS connect " + Parameters.Location + " failed [" + error.GetType().Name + "]:", error, Log.GetStackTrace());
                }
                // A failure leaves the state at Connecting, which CheckConnected still accepts.
                throw error.PreserveStackTrace();
            }
            finally
            {
                // Dispose of resources assiated with an unsuccessful connect ...
                client?.Dispose();
                sslStream?.Dispose();
                io?.Dispose();

                perfe.Dispose();
            }
        }

        /// <summary>
        /// Sends a data frame of octets.
        /// </summary>
        /// <param name="content">Binary data (octets) to be transmitted.</param>
        /// <param name="messagetype"></param>
        /// <param name="endofmessage"></param>
        /// <param name="cancellationtoken">A token indicating the caller wants to cancel the operation.</param>
        /// <returns></returns>
        public async Task SendAsync(ArraySegment<byte> content, WebSocketMessageType messagetype, bool endofmessage, CancellationToken cancellationtoken)
        {
			Frame frame;
			
			try
            {
                // Connecting also passes this check, so frames can be queued before the handshake
                // finishes; SendFlush transmits nothing until the state is Open, and they go out then.
                CheckConnected();

				// Create a data frame item, enqueue, and wait for an event ...
                frame = new Frame(content, (WebSocketCode)messagetype, endofmessage);
                // Completion is awaited through Delivered. The cancellation token is not observed
                // once a frame is queued.
                SendEnqueue(frame);
                await frame.Delivered;
            }
            catch (Exception error)
            {
                Warning(ShowErrors, "W4737-04: WSC <#### " + error.Message, error);
                Error = error.PruneToSignificant();
                throw;
			}
		}

        /// <summary>
        /// Receives a data frame of octets and/or a control frame.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="cancellationtoken">A token indicating the caller wants to cancel the operation.</param>
        /// <returns></returns>
        public async Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationtoken)
        {
			byte[] iobuffer = null;
            var result = new WebSocketReceiveResult();

            CheckConnected();

            WebSocketFrameHeader frame;

            try
            {
                bool controlframe;

                do
                {
					controlframe = false;

                    // Reads in 8 KB chunks until the buffer holds a complete frame. A read of 0
                    // bytes means the peer closed the stream.
                    while (!ReadBuffer.IsFrameComplete)
                    {
                        if (WasDisposed || cancellationtoken.IsCancellationRequested)
                        {
                            throw new OperationCanceledException("E4931-02: web socket reading cancelled.");
                        }

						iobuffer = iobuffer ?? new byte[8192];
						var iobytes = await IO.ReadAsync(iobuffer, 0, iobuffer.Length, cancellationtoken);
						if (0 < iobytes)
                        {
							Trace(ShowLowIO, "M4556-05: WSC ----> " + iobytes + ":", HexDump.Convert(iobuffer, 0, iobytes, 16));
							ReadBuffer.Write(iobuffer, 0, iobytes);
						}
						else
						{
							throw new WebSocketException(true, "E4555-11: web-socket network connection closed.");
						}
					}

					frame = ReadBuffer.CurrentFrame;
					Trace(ShowIO, "M4556-15: WSC ====> " + frame.Code + " (" + frame.PayloadLength + ") ...");

					// Ping and pong frames are handled here and the loop reads on, so the caller
					// receives only data or close frames.
					switch (frame.Code)
					{
						case WebSocketCode.Text:
						case WebSocketCode.Binary:
							{
								break;
							}

						case WebSocketCode.Ping:
							{
								ReceivePing(frame);
								controlframe = true;
								break;
							}

						case WebSocketCode.Pong:
							{
								ReceivePong();
								controlframe = true;
								break;
							}

						case WebSocketCode.Close:
							{
								// Client wants to disconnect so always accept a close request
								// as final; complete pending operations first though.
								Warning(ShowLowIO, "W4556-13: WS close received.");
								// Closed runs Cleanup, which disposes ReadBuffer, so the close result
								// returns here, before any Read.
								SetState(WebSocketState.Closed);
								result.MessageType = WebSocketMessageType.Close;
								result.EndOfMessage = true;
								return result;
							}

						default:
							{
								Warning(condition: true, "W4556-14: WS client code " + frame.Code + " was ignored.");
								ReadBuffer.ClearFrame();
								controlframe = true;
								break;
							}
					}
				}
                while (controlframe);

                // Transfer available decoded content into the recipient buffer ...
                result.Count = ReadBuffer.Read(buffer.Array, buffer.Offset, buffer.Count);

                // Indicate any end-of-message condition pertaining to the read opertion ...
                result.EndOfMessage = ReadBuffer.IsAtEof;

                // Specify type of received content as an enum of type WebSocketMessageType ...
                result.MessageType = (WebSocketMessageType)frame.Code;

                // Release resources for current decoding frame if present and at end-of-file ...
                if (ReadBuffer.IsAtEof)
                {
                    ReadBuffer.ClearFrame();
                }
            }
            catch (Exception error)
            {
                Warning(ShowErrors, "W4737-04: WSC ####> " + error.Message, error);
                Error = error.PruneToSignificant();
                // ObjectDisposedException comes from a teardown that has already happened, so no
                // second setup warning is logged for it.
                if (!(error is ObjectDisposedException))
                {
                    Warning(ShowSetup, "W4557-01: WS client receive error [" + error.GetType().Name + "]:", error);
                }
                SetState(WebSocketState.Closed);
                throw error.PreserveStackTrace();
            }

			return result;
		}

        private async Task<ArraySegment<byte>> CreateHttpUpgradeRequest()
        {
            string token = null;

            var headers = new NameValueCollection();
            headers["Host"] = URI.Authority;
            headers["Connection"] = "Upgrade";
            headers["Upgrade"] = "websocket";
            headers["Sec-WebSocket-Key"] = SecKey;
            headers["Sec-WebSocket-Version"] = "13";

            // A configured AccessToken always wins. The factory is asked only when TLS client
            // authentication did not succeed but certificates were offered.
            if (AccessToken != null)
            {
                token = AccessToken;
            }
            else
            if (!IsClientAuthenticated)
            {
                if (HasCertificates)
                {
                    if (Parameters.TokenFactory != null)
                    {
                        token = await Parameters.TokenFactory();
                    }
                }
            }

            if (token != null)
            {
                headers["Authorization"] = "Bearer " + token;
            }

            using (var buffer = new MemoryStream())
            {
                using (var writer = new StreamWriter(buffer, Encoding.ASCII))
                {
                    writer.NewLine = "\r\n";

                    writer.WriteLine("GET " + URI.PathAndQuery + " HTTP/1.1");

                    foreach (string key in headers.Keys)
                    {
                        writer.WriteLine(key + ": " + headers[key]);
                    }

                    // An empty line ends the header block.
                    writer.WriteLine();

                    writer.Flush();

                    var data = buffer.ToArray();

                    Trace(ShowSetup, "M4555-15: <~~~~ HTTP request:", Encoding.ASCII.GetString(data));

                    return new ArraySegment<byte>(data);
                }
            }
        }

        private async Task<bool> ReadHttpUpgradeResponse()
        {
            bool result = true;
            int offset = 0;
            byte[] iobuffer = new byte[4096];

            // Matches the status line and headers up to the blank line; the message group may
            // absorb header text because of its greedy `.*`.
            var rxheader = new Regex(@"HTTP/1.\d\s+(?<status>[0-9]{3})\s+(?<message>.*)(?<header>.*\r\n)+\r\n");

            do
            {
                /*
                 * Read response from server until we have a complete set of response headers ...
                 */
                int bytes = await IO.ReadAsync(iobuffer, offset, iobuffer.Length - offset);
                if (0 < bytes)
                {
                    offset += bytes;
                    var htext = ReadHttpResponseHeader(iobuffer, 0, offset);
                    if (htext != null)
                    {
                        /*
                         * Look for and validate response header statuses ...
                         */
                        var match = rxheader.Match(htext);
                        if (match.Success)
                        {
                            var httpstatus = (HttpStatusCode)int.Parse(match.Groups["status"].Value);

                            var headers = ParseHeaders(from c in match.Groups["header"].Captures.Cast<Capture>() select c.Value);

                            Trace(ShowSetup, "M4555-15: ~~~~> HTTP response " + (int)httpstatus + " " + match.Groups["message"].Value + ":", htext, headers.ToDebugString());

                            switch (httpstatus)
                            {
                                case HttpStatusCode.Unauthorized:
                                    if (AccessToken == null)
                                    {
                                        // A 401 fails only when no access token is configured;
                                        // with a token, and for any other status, the check moves
                                        // straight on to Sec-WebSocket-Accept.
                                        throw new NotImplementedException("E4735-26: TODO: request access-token.");
                                    }
                                    break;
                            }

                            CheckSecAccept(headers);

                            // Write any part of the stream that belongs to frame data ...
                            var remainder = htext.Length;
                            ReadBuffer.Write(iobuffer, remainder, offset - remainder);

                            break;
                        }
                        else
                        {
                            throw new WebSocketException("E4555-13: parsing HTTP response failed.");
                        }
                    }
                }
                else
                {
                    throw new WebSocketException("E4555-12: web-socket network connection closed.");
                }
            }
            while (offset <= iobuffer.Length);

            return result;
        }

        private byte[] TryDecodeBase64String(string argument)
        {
            byte[] result;

            try
            {
                result = Convert.FromBase64String(argument);
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        private void CheckSecAccept(NameValueCollection headers)
        {
            var header = "Sec-WebSocket-Accept";

            var value = TryDecodeBase64String(headers[header]);
            if (value != null)
            {
                // Sec-WebSocket-Accept must equal SHA-1 of the key concatenated with the fixed
                // GUID, compared as raw bytes after base64 decoding.
                var key = (SecKey + WebSocketConstants.StaticUUID).ToUTF8();
                var ack = key.ToSHA1();

                if (0 != ByteArrayComparer.CompareS(value, ack))
                {
                    throw new WebSocketException
                    (
                        "E4556-02: web-socket header " + header.Quote() + " was invalid."
                    );
                }
            }
            else
            {
                throw new WebSocketException
                (
                    "E4556-01: web-socket header " + header.Quote() + " was missing or malformed."
                );
            }
        }

        private NameValueCollection ParseHeaders(IEnumerable<string> enumerable)
        {
            string[] tokens;

            var headers = new NameValueCollection();

            foreach (var header in enumerable)
            {
                // Tokenize the header by splitting the header components by the ':' separator ...
                tokens = header.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Trim()).ToArray();

                // Set or add new was specific header ...
                if (2 == tokens.Length)
                {
                    headers[tokens[0]] = tokens[1];
                }
            }

            return headers;
        }

        private string ReadHttpResponseHeader(byte[] buffer, int offset, int count)
        {
            // A countdown state machine that needs CR LF CR LF: 4 and 2 wait for CR, 3 and 1 wait
            // for LF, and any other byte resets to 4. It reaches 0 right after the final LF, so i
            // is then the header length including the blank line.
            int state = 4, i = 0;

            for (; i < count && 0 < state; i++)
            {
                var ch = buffer[offset + i];

                switch (state)
                {
                    case 2:
                    case 4:
                        {
                            state = (ch == '\r') ? state - 1 : 4;
                        }
                        break;

                    case 1:
                    case 3:
                        {
                            state = (ch == '\n') ? state - 1 : 4;
                        }
                        break;
                }
            }

            return (state == 0) ? Encoding.ASCII.GetString(buffer, offset, i) : null;
        }


        /// <summary>
        /// Offers every configured certificate and returns the first. A null return means no client
        /// certificate is sent.
        /// </summary>
        private X509Certificate SelectClientCertificate(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            X509Certificate2 result = null;
            var certificates = Parameters.Certificates;
            if (certificates != null)
            {
                for (int i = 0; i < certificates.Count; ++i)
                {
                    localCertificates.Add(certificates[i]);
                    if (i == 0)
                    {
                        result = certificates[i];

                        // Save the selected certificate for debugging and other sundry introspective purposes.
                        SelectedClientCertificate = result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the ping payload, clears the frame, then echoes the same bytes in a pong.
        /// </summary>
        private void ReceivePing(WebSocketFrameHeader frame)
        {
            // Control frames carry at most 125 octets of payload (RFC6455, section 5.5).
            const long MaximumControlPayloadLength = 125;

            // The range check comes before the allocation, so a bogus length cannot cause a huge
            // array.
            if (frame.PayloadLength < 0 || frame.PayloadLength > MaximumControlPayloadLength)
            {
                throw new WebSocketException
                (
                    "E4556-16: web-socket control frame payload length " + frame.PayloadLength + " was invalid."
                );
            }

            var buffer = new byte[frame.PayloadLength];

            ReadBuffer.Read(buffer, 0, buffer.Length);
            ReadBuffer.ClearFrame();

            SendPong(buffer);
        }

        private void ReceivePong()
        {
            ReadBuffer.ClearFrame();
        }

        private void SendPong(byte[] payload = null)
        {
            payload = payload ?? new byte[0];

            var frame = new Frame(new ArraySegment<byte>(payload), WebSocketCode.Pong, endofmessage: true);
            SendEnqueue(frame);
        }

        private void SchedulePongTimer()
        {
            // Re-arms itself every 5 units of TimerScheduler while the state is Open, sending an
            // empty unsolicited pong as a keep-alive.
            Timers.SetTimeout(this, 5, () =>
            {
                if (State == WebSocketState.Open)
                {
                    SendPong(); // Periodic PONG?
                    SchedulePongTimer();
                }
            });
        }


		/// <summary>
		/// Enqueues a data transmission operation for sending.
		/// </summary>
		/// <param name="frame"></param>
		private void SendEnqueue(Frame frame)
        {
            lock (_sendqueue)
            {
                _sendqueue.Enqueue(frame);
            }

            SendStart();
        }

        /// <summary>
        /// Starts a SendFlush unless one is running; only the caller that finds none running starts
        /// one, so writes go out one at a time.
        /// </summary>
        private void SendStart()
        {
            bool frun;

            lock (_sendqueue)
            {
                frun = !_sending;
                _sending = true;
            }

            if (frun)
            {
                SendFlush();
            }
        }

        /// <summary>
        /// Dequeues a transmission operation for sending.
        /// </summary>
        /// <returns></returns>
        private Frame SendDequeue()
        {
            Frame result = null;

            lock (_sendqueue)
            {
                // Nothing is sent before the state is Open; OnEnterOpen then starts SendFlush again.
                if (0 < _sendqueue.Count && State == WebSocketState.Open)
                {
                    result = _sendqueue.Dequeue();
                }
                else
                {
                    _sending = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Transmits any outgoing data frame operation enqueued.
        /// </summary>
        private async void SendFlush()
        {
            while (true)
            {
                Frame frame = SendDequeue();
                if (frame != null)
                {
                    try
                    {
						// Transfer data from input data queue to output buffer ...
						var data = frame.Content;
                        WriteBuffer.Write(data.Array, data.Offset, data.Count);

                        // Finalize frame messaging, and construct a frame buffer range ...
                        var pdu = WriteBuffer.PrepareToSend(frame.MessageType);

                        Trace(ShowIO, "M4556-03: WSC <==== " + frame.MessageType + " (" + data.Count + ")");

						await WriteIO(pdu);

						frame.SetDelivered();
					}
					catch (Exception error)
                    {
                        frame.SetFailed(error);
					}
				}
                else
                {
                    break;
                }
            }
        }


        private void CheckConnected()
        {
            switch (State)
            {
                case WebSocketState.Open:
                    // A socket found disconnected moves the client to Closed before throwing.
                    if (!Client.Connected)
                    {
                        SetState(WebSocketState.Closed);
                        throw new WebSocketException("E4557-02: web-socket client is not connected.");
                    }
                    break;

                case WebSocketState.Connecting:
                    break;

                default:
                    throw new WebSocketException("E4557-03: web-socket client is closed.");
            }
        }

        private async Task WriteIO(ArraySegment<byte> frame)
        {
            CheckConnected();

            Trace(ShowLowIO, "M4556-03: WSC <---- " + frame.Count + " (" + (Client.Connected ? "connected" : "disconnected") + "):", HexDump.Convert(frame, 16));

            await IO.WriteAsync(frame.Array, frame.Offset, frame.Count);
            await IO.FlushAsync();
        }


        /// <summary>
        /// Pairs an outgoing payload with a task that completes once it is written, or faults if
        /// writing fails.
        /// </summary>
        private class Frame
        {
            private readonly TaskCompletionSource<int> _completion;

            public ArraySegment<byte> Content { get; }

            public WebSocketCode MessageType { get; }

            public bool EndOfMessage { get; }

            public Task Delivered
                => _completion.Task;

            public Frame(ArraySegment<byte> content, WebSocketCode messagetype, bool endofmessage)
            {
                Content = content;
                MessageType = messagetype;
                EndOfMessage = endofmessage;

                _completion = new TaskCompletionSource<int>();
            }

            public void SetDelivered()
            {
                _completion.SetResult(0);
            }

            public void SetFailed(Exception error)
                => _completion.SetException(error);
        }
    }
}
