/*
 * Runs a client for a CUBE server. Each call goes either through HTTP requests whose use is
 * controlled by a small state machine, or through pooled web-sockets. Callers never touch the
 * state directly. They queue events (allocate a request, wait for connection, release a request)
 * and await the tasks those events complete, while the StatefulObject base runs the handlers. The
 * first queued event moves the client from Initial to Connecting. ConnectWork then probes the
 * server with OPTIONS for each candidate authentication method and reports back through a
 * ConnectStatusEvent, which leads to Running or Failed. In Running, queued requests are handed out
 * up to the parallel limit. Location and Credential must be set before first use, because reading
 * them through their Lazy wrappers freezes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Linq;

using Common;
using Common.Logging;
using Common.Statistics;
using Common.Stateful;

using Security.Context;
using Security.OAuth;
using Security.Streams;

using DRATAVEL;
using DRATAVEL.Configuration;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL.Extensions;
using DRATAVEL.Factory;
using DRATAVEL.Security;
using DRATAVEL.Serialization;

using Serialization.S4450;

using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Security;

using Communication.Client.WebSocket;

namespace DRATAVEL.Network
{
/// <summary>
/// Holds shared connection state per instance: one chosen authentication method, one token cache
/// and one pool of request slots, used by every API method.
/// </summary>
public class CubeHttpClient : StatefulObject, ICUBE4365Client, IDisposable, ICubeHttpClient
{
#region Private Fields

    /// <summary>
    /// Allocation events that wait for a free request slot; ScheduleWaiters or FailWaiters
    /// completes them.
    /// </summary>
    readonly WaitableEventQueue<AllocateRequestEvent>   _waiters;
    /// <summary>
    /// ConnectionWait callers parked while Connecting; requeued as events on Running, failed on
    /// Failed or Final.
    /// </summary>
    readonly WaitableEventQueue<ConnectWaitEvent>       _connectwaiters;

    /// <summary>
    /// Requests handed out and not yet released; its count against NumberOfParallelRequests is the
    /// slot limit, and it is changed only in ScheduleWaiters and ProcessReleaseRequest.
    /// </summary>
    readonly HashSet<HttpWebRequest>            _active;

    /// <summary>
    /// Per-instance number taken from the shared static seed, shown by ToString, e.g.
    /// "CubeHttpClient(3)".
    /// </summary>
    readonly int                                _id;

    /// <summary>
    /// Method picked by the successful OPTIONS probe, stored in ProcessConnectStatus; it decides
    /// how pooled requests are authenticated and whether CreateRequest refreshes the token first.
    /// </summary>
    AuthStatus      _sauth;

    string                          _givenlocation;
    /// <summary>
    /// Parses _givenlocation once on first LocationURI read; after that the Location setter throws.
    /// </summary>
    readonly Lazy<Uri>              _location;

    object                          _givencredential;
    /// <summary>
    /// Evaluates _givencredential once; not readonly, yet assigned only in the constructor.
    /// </summary>
    Lazy<ISecurityContext>          _security;

    Lazy<X509Certificate2Collection> _clientcertificates;

    /// <summary>
    /// Cached token and the UTC time after which GetAccessToken fetches a new one;
    /// default(DateTime) forces a fetch on the next call.
    /// </summary>
    AccessToken     _token;
    DateTime        _tokenexpires;

    static int      _idseed;

#endregion
#region Public Properties 

    /// <summary>
    /// Each read calls GetAccessToken, so it can trigger a token request when the cached one has
    /// expired.
    /// </summary>
    protected Task<string> AccessToken => GetAccessToken();

    public X509Certificate2Collection ClientCertificates => _clientcertificates.Value;

    /// <summary>
    /// Used for the OPTIONS probes as 8000 ms, for both Timeout and ReadWriteTimeout.
    /// </summary>
    private TimeSpan ConnectTimeout => TimeSpan.FromSeconds(8);

    /// <summary>
    /// Accepts any object, but only null or an ISecurityContext passes ValidateSecurity; other
    /// types fail when first evaluated, not when set.
    /// </summary>
    public object Credential
    {
        get => _givencredential;

        set
        {
            if(_security.IsValueCreated)
            {
                throw (new InvalidOperationException("E4911-08: credential was already evaluated."));
            }

            _givencredential = value;
        }
    }

    private static string           InterfaceVersion => DRATAVEL_InterfaceTypeSet.InterfaceVersion;

    /// <summary>
    /// Must hold an absolute URI; this is checked only when LocationURI is first read, not in the
    /// setter.
    /// </summary>
    public string Location
    {
        get => _givenlocation;

        set
        {
            if(_location.IsValueCreated == false)
            {
                _givenlocation = value;
            }
            else
            {
                throw (new InvalidOperationException("E4910-08: location can not be modified."));
            }

        }
    }

    Uri                             LocationURI => _location.Value;

    /// <summary>
    /// Short form used in error messages, e.g. "cube.example:443" for an https location with the
    /// default port.
    /// </summary>
    string                      LocationDebugName => LocationURI.Host + ":" + LocationURI.Port;

    /// <summary>
    /// Fetched from the factory on each access; not cached here.
    /// </summary>
    ICUBEBinarySerializer           Serializer => DRATAVELFactory.GetSerializer();

    /// <summary>
    /// With 1, only one HttpWebRequest is out at a time; further CreateRequest calls wait in
    /// _waiters until ReleaseRequest frees the slot.
    /// </summary>
    protected int   NumberOfParallelRequests => 1;

    protected int   NumberOfParallelWebSockets => 1;

    private ISecurityContext        Security => _security.Value;

    public IAccessTokenFactory      TokenFactory => throw new NotImplementedException();

    protected bool      UseAccessToken => ShouldUseAccessToken();

    /// <summary>
    /// Null without a credential; reading it evaluates the credential, so an unsupported credential
    /// type throws here.
    /// </summary>
    public string               UserName => Security?.UserName;

    public bool                 UseWebSocket { get; set; }

    private bool                WasDisposed { get; set; }

    private WebSocketPool        WSPOOL => WebSocketPool.Instance;

#endregion
#region Construction

    /// <summary>
    /// Only registers handlers; no network traffic happens until the first allocation or
    /// connect-wait event moves the state out of Initial.
    /// </summary>
    public CubeHttpClient()
    {
        _id = Interlocked.Increment(ref _idseed);

        _waiters = new WaitableEventQueue<AllocateRequestEvent>();
        _connectwaiters = new WaitableEventQueue<ConnectWaitEvent>();

        _active = new HashSet<HttpWebRequest>();

        _location = new Lazy<Uri>(ValidateLocation);

        _security = new Lazy<ISecurityContext>(ValidateSecurity);

        _clientcertificates = new Lazy<X509Certificate2Collection>(ValidateClientCertificates);

        AddHandler<AllocateRequestEvent>(ProcessAllocateRequest);

        AddHandler<ReleaseRequestEvent>(ProcessReleaseRequest);

        AddHandler<ConnectStatusEvent>(ProcessConnectStatus);

        AddHandler<ConnectWaitEvent>(ProcessConnectWait);
    }

#endregion
#region Object Overrides 

    /// <summary>
    /// Event, IO and stream tracing follow their own flags; connect and warning output also turn on
    /// with the verbose flag.
    /// </summary>
    protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DRATAVELClientEventsTraceFlag));

    protected virtual bool ShowIO => ClassTrace.IsTraceEnabled(typeof(DRATAVELClientIOTraceFlag));

    protected virtual bool ShowStreams => ClassTrace.IsTraceEnabled(typeof(DRATAVELClientStreamsTraceFlag));

    protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELVerboseTraceFlag));

    protected bool ShowConnect => Verbose || ClassTrace.IsTraceEnabled(typeof(DRATAVELConnectTraceFlag));

    protected bool ShowWarnings => Verbose || ClassTrace.IsTraceEnabled(typeof(DRATAVELWarningsTraceFlag));

    protected bool ShowValidation => Verbose;

    public override string ToString() => (GetType().Name + "(" + _id + ")");

    /// <summary>
    /// Throws ApplicationException, with a default code when no message is given; used for the
    /// threading and state preconditions of the handlers.
    /// </summary>
    private void Check(bool condition, string message = null)
    {
        if(condition == false)
        {
            throw (new ApplicationException(message ?? "E4267-02: CUBE client check failed."));
        }
    }

    /// <summary>
    /// Calls are removed from non-DEBUG builds, together with the evaluation of their arguments, so
    /// the debug formatting costs nothing there.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    protected void TraceIO(string message, object pdu)
    {
        Trace(ShowIO,message,ObjectDebugFormatter.ToDebugString(pdu));
    }

    protected override void Dispose(bool disposing)
    {
    }

#endregion
     
#region CUBE Method Impletation 

    /// <summary>
    /// Sends ATTACH and returns the response only if no result has Failed disposition; failures are
    /// turned into exceptions by ConvertToException and thrown together as one combined exception.
    /// </summary>
    public async Task<AttachResponse> Attach(byte[] anchorkey, params AttachParameters[] parameters)
    {
        var request = new AttachRequest();

        request.AnchorKey = anchorkey;
        request.Parameters = parameters.ToList();

        var response = await TransactAPI<AttachRequest,AttachResponse>("ATTACH",request);

        var errormessages = response.Results.Where(r => r.Disposition == AttachDisposition.Failed).Select(ConvertToException).ToList();

        if(errormessages.Any())
        {
            throw (errormessages.CombineToOne());
        }

        return response;
    }

    /// <summary>
    /// Sends the Base32 stream key as query parameter "d" and returns the raw response stream,
    /// which the caller must read and dispose.
    /// </summary>
    public async Task<Stream> Get(byte[] streamkey, object parameter=null)
    {
        Exception           error = null;
        HttpWebRequest      request = null;
        NameValueCollection queryparams = new NameValueCollection();

        var perfe = new PerformanceEvent("CUBE.Client.HTTP.GET");

        try
        {
            queryparams.Add("d",ByteArrayExtensions.ToBase32(streamkey));

            request = await CreateRequest("GET", queryparams, null);

            var response = (HttpWebResponse)(await request.GetResponseAsync());
            var stream = response.GetResponseStream();
            
            if(ShowStreams)
            {
                Log.Create(LogSeverity.Debug).WithHeader("M5052-05: GET " + streamkey.To20String() + " OK").Submit();
            }

            return stream;
        }

        catch(Exception ex)
        {
            // Non-web exceptions pass through TranslateException unchanged; WebExceptions become
            // CUBE client, access or not-found exceptions.
            throw (TranslateException(ex,"GET").PreserveStackTrace());
        }

        finally
        {
            TraceIO("M4264-23: CUBE client ----> GET " + streamkey.To20String(),error);

            // The finally runs when this method completes, so the slot is released while the
            // caller may still be reading the returned stream.
            ReleaseRequest(request);

            perfe.Dispose();
        }
    }

    /// <summary>
    /// Reports whether a stream exists: 200 gives true, 404 gives false, and any other status
    /// throws.
    /// </summary>
    public async Task<bool> Head(byte[] streamkey, object parameter=null)
    {
        bool                result = true;
        Exception           error = null;
        HttpWebRequest      request = null;
        NameValueCollection queryparams = new NameValueCollection();

        try
        {
            queryparams.Add("d",ByteArrayExtensions.ToBase32(streamkey));

            request = await CreateRequest("HEAD", queryparams);

            HttpWebResponse     response;

            try
            {
                response = (HttpWebResponse)(await request.GetResponseAsync());
            }

            catch(WebException wex)
            {
                // HttpWebRequest raises 4xx and 5xx as WebException; taking its attached response
                // lets a 404 reach the switch as a normal result.
                if(wex.Response is HttpWebResponse er)
                {
                    response = er;
                }

                else
                {
                    // A WebException without an HTTP response (timeout, DNS, TLS) is rethrown, to
                    // be translated below.
                    throw (wex.PreserveStackTrace());
                }

            }

            // The response is disposed after the switch, also when the default branch throws.
            using(response)
            switch(response.StatusCode)
            {
                case HttpStatusCode.OK:

                    result = true;

                    break;

                case HttpStatusCode.NotFound:

                    result = false;

                    break;

                default:

                    throw (new ApplicationException("E4292-22: status code " + response.StatusCode + " was unexpected."));
            }

            return result;
        }

        catch(Exception ex)
        {
            throw (TranslateException(ex,"HEAD").PreserveStackTrace());
        }

        finally
        {
            TraceIO("M4292-17: CUBE client ----> HEAD " + streamkey.To20String() + " -> " + result + ".",error);

            ReleaseRequest(request);
        }

    }

    /// <summary>
    /// Checks many keys in one POST to the "HEAD" path, sending and receiving a serialized
    /// StreamKeySet.
    /// </summary>
    public async Task<StreamKeySet> Head(StreamKeySet argument)
    {
        Exception           error = null;
        HttpWebRequest      request = null;

        try
        {
            request = await CreateRequest("POST", null, "HEAD");

            request.ContentType = "x-application/cube4296";

            // The body is written and closed synchronously before the response is requested.
            using(var s = request.GetRequestStream())
            {
                StreamKeySetSerializer.Serialize(argument,s);
            }

            HttpWebResponse     response;

            try
            {
                 response = (HttpWebResponse)(await request.GetResponseAsync());
            }

            catch(WebException wex)
            {
                if(wex.Response is HttpWebResponse er)
                {
                    response = er;
                }

                else
                {
                    throw (wex.PreserveStackTrace());
                }

            }

            // Any status other than 200 throws, including error responses taken from the
            // WebException above.
            if(response.StatusCode != HttpStatusCode.OK)
                throw (new ApplicationException("E4292-22: CUBE status code " + response.StatusCode + " was unexpected."));
                

            StreamKeySet        result;

            using(var s = response.GetResponseStream())
            {
                result = StreamKeySetSerializer.Deserialize(s,Int32.MaxValue);
            }

            return result;
        }

        catch(Exception ex)
        {
            throw (TranslateException(ex,"HEAD").PreserveStackTrace());
        }

        finally
        {
            TraceIO("M4296-04: HEAD (multiple) -> " + (error == null ? "OK" : error.Message),error);

            ReleaseRequest(request);
        }

    }

    /// <summary>
    /// Wraps the keys into a StreamKeySet for the batch HEAD and returns the key list of the set
    /// the server sends back.
    /// </summary>
    public async Task<IEnumerable<byte[]>> Head(IEnumerable<byte[]> keys)
    {
        var keyset = new StreamKeySet();

        keyset.StreamKeys = keys.ToList(); 

        keyset = await Head(keyset);

        return keyset.StreamKeys;
    }

    public async Task<ManifestResponse> Manifest(ManifestRequest request)
    {
        return (await TransactAPI<ManifestRequest,ManifestResponse>("MANIFEST",request));
    }

    public async Task<QueryResponse> Query(QueryRequest request)
    {
        return (await TransactAPI<QueryRequest,QueryResponse>("QUERY",request));
    }

    /// <summary>
    /// Uploads a stream and returns its SHA-256 digest. It writes the body through a hashing stream
    /// and compares the digest with the one the server reports, so a corrupted transfer raises an
    /// error instead of returning a key.
    /// </summary>
    public async Task<byte[]> Put(Stream source,PutParameters parameter=null)
    {
        Exception           error = null;
        HttpWebResponse     response = null;
        HttpWebRequest      request = null;
        SHA256DigestWriteStream      bstream = null;
        PerformanceEvent    perfe = new PerformanceEvent("CUBE.Client.HTTP.PUT");
        byte[]              digest1 = null;
        byte[]              digest2 = null;

        try
        {
            request = await CreateRequest("POST", null, "PUT");

            var retention = parameter?.Retention;

            if(retention != null)
            {
                // Retention policy names are sent as one separated list in a single header; with
                // no parameter or no retention the header is left out.
                request.Headers.Add("X-CUBE-4365-05-RetentionPolicy",retention.Select(e => e.PolicyName).ToSeparatorList());
            }

            using(var r = await request.GetRequestStreamAsync())
            {
                using(bstream = new SHA256DigestWriteStream(r))
                {
                    await source.CopyToAsync(bstream);

                    // The digest is read before the hashing stream is disposed, while all copied
                    // bytes have passed through it.
                    digest1 = bstream.GetDigest();
                }
            }

            var wr = await request.GetResponseAsync();

            response = (HttpWebResponse)wr;

            string hashheader = response.GetResponseHeader("X4263-15_SHA256");
            // Only the digest header is needed, so the response is disposed at once and its body
            // is never read.
            response.Dispose();

            // A missing header or one that does not decode as Base32 ends in E4263-16; a decoded
            // digest that differs from the local one ends in E4263-17.
            if(hashheader != null && Base32Encoding.TryGetBytes(hashheader,out digest2))
            {
                if(ByteArrayComparer.CompareS(digest1,digest2) != 0)
                {
                    throw (new CubeClientException("E4263-17: CUBE client PUT transfer digest mismatch.",null,null));
                }
            }

            else
            {
                throw (new CubeClientException("E4263-16: CUBE client unable to extract digest from PUT response.",null,null));
            }

            if(ShowStreams)
            {
                Log.Create(LogSeverity.Debug).WithHeader("M5052-05: PUT " + digest2.To20String() + " OK").Submit();
            }

            // At this point digest2 equals digest1, so the server-reported digest returned is also
            // the one computed locally.
            return (digest2);
        }

        catch(Exception ex)
        {
            // Kept so the finally trace can show the failure.
            error = ex;

            throw (TranslateException(error,"PUT").PreserveStackTrace());
        }

        finally
        {
            TraceIO("M2464-24: CUBE client <---> PUT " + digest1?.To20String(),error);

            ReleaseRequest(request);

            perfe.Dispose();
        }
    }

    public async Task<RetentionResponse> Retain(RetentionRequest request)
    {
        return (await TransactAPI<RetentionRequest,RetentionResponse>("RETAIN",request));
    }

    public async Task<StatusResponse> Status(StatusRequest request = null)
    {
        request = request ?? new StatusRequest();

        return (await TransactAPI<StatusRequest,StatusResponse>("STATUS",request));
    }

    public async Task<SubscribeResponse> Subscribe(SubscribeRequest request=null)
    {
        request = request ?? new SubscribeRequest();

        return (await TransactAPI<SubscribeRequest,SubscribeResponse>("SUBSCRIBE",request));
    }

    public async Task<PullResult> Pull(PullParameters parameters)
    {
        return (await TransactAPI<PullParameters,PullResult>("PULL",parameters));
    }

    public async Task<PushResult> Push(PushRequest request)
    {
        return (await TransactAPI<PushRequest,PushResult>("PUSH",request));
    }

    public Task<ControlResponse> Control(ControlRequest request)
    {
        throw (new NotImplementedException());
    }

#endregion
#region Private Implementation - API

    /// <summary>
    /// Common path for the request/response methods. It waits until connected, picks HTTP or
    /// web-socket by UseWebSocket, and wraps every failure in CubeTransactionException.
    /// </summary>
    private async Task<R> TransactAPI<Q,R>(string method,Q input) 
    {
        // Rejects calls made while the object is processing an event, since the wait below is
        // completed by those event handlers.
        Check(IsProcessing == false);

        // E.g. "CUBE.Client.HTTP.QUERY"; on failure the exception type is appended as an extra
        // key, e.g. "CUBE.Client.HTTP.QUERY.CubeClientException".
        var prefix = "CUBE.Client." + (UseWebSocket ? "WS" : "HTTP") + "." + method;

        var perfe = new PerformanceEvent(prefix);

        try
        {
            // Returns once the state is Running; a Failed state younger than 5 s fails this at
            // once with the stored error.
            await ConnectionWait();

            R output;

            if(UseWebSocket == false)
            {
                output = await TransactAPI_HTTP<Q,R>(method,input);
            }

            else
            {
                output = await TransactAPI_WS<Q,R>(method,input);
            }

            return output;
        }

        catch(Exception x)
        {
            perfe.AddEventKey(prefix + "." + x.GetType().Name);

            throw (new CubeTransactionException("E5155-10: CUBE method " + method + " transaction failed.",x));
        }

        finally
        {
            perfe.Dispose();
        }

    }

    /// <summary>
    /// Posts the serialized input to the method name below the location and deserializes a 200 body
    /// as R; 10 s timeouts apply to connect and to stream IO.
    /// </summary>
    private async Task<R> TransactAPI_HTTP<Q,R>(string method, Q input) 
    {
        HttpWebRequest                      request = null;
        WebExceptionStatus                  wexstatus = WebExceptionStatus.Success;
        HttpWebResponse                     response;
        Exception                           error;

        try
        {
            request = await CreateRequest("POST", null, method);

            request.ContentType = "x-application/dratavel";
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;

            // Serializing into memory first means a serializer failure throws before any byte
            // reaches the request stream.
            using(MemoryStream buffer = new MemoryStream())
            {
                using(Stream stream = await request.GetRequestStreamAsync())
                {
                    Serializer.SerializeToStream(buffer,input);

                    buffer.Position = 0;
                    
                    await buffer.CopyToAsync(stream);
                    await stream.FlushAsync();
                }
            }

            TraceIO("M4267-06: CUBE client <---- [" + input + "]:",input);

            response = (HttpWebResponse)(await request.GetResponseAsync());

            error = null;
        }

        catch(WebException ex)
        {
            // Only WebExceptions are translated here; other exceptions propagate unchanged and are
            // wrapped by TransactAPI.
            throw (TranslateException(ex,method).PreserveStackTrace());
        }

        finally
        {
            // The slot is released once the response headers are in, before the body is read.
            ReleaseRequest(request);
        }

        // Handles a response that arrived without a WebException but with a status other than 200,
        // by collecting the error codes found in its body text.
        if(error != null || HttpStatusCode.OK != response.StatusCode) 
        {
            string      responsetext;

            try
            {
                using(var rs = response.GetResponseStream())
                {
                    responsetext = new StreamReader(rs).ReadToEnd();
                }
            }

            catch(Exception x)
            {
                responsetext = "unavailable: " + x.ToSummaryString();
            }

            Warning(Verbose,"E4267-03: CUBE client HTTP request failed (" + wexstatus + ", " + ((int)response.StatusCode) + "):",responsetext ?? "(no response content)",error?.ToString());


            var errors = new List<Exception>();

            if(error != null)
            {
                errors.Add(error);
            }

            // Each match runs from a code such as "E4267-01:" to the end of its line, because '.'
            // does not match a newline; e.g. a body "E4267-01: missing" yields one
            // CubeServerException with that text.
            foreach(Match match in new Regex(@"\w\d{4}-\d{2}\:.*").Matches(responsetext))
            {
                errors.Add(new CubeServerException(match.Value));
            }

            // Two or more collected exceptions are wrapped in an AggregateException; otherwise
            // error keeps its earlier value.
            error = errors.Count() > 1 ? new AggregateException(errors) : error;

            throw (new CubeClientException("E4267-03: CUBE client HTTP request at " + Location.Quote() + " failed (" + ((int)response.StatusCode) +  ").",error,responsetext));
        }

        R       output;

        using(var stream = response.GetResponseStream())
        {
            output = Serializer.DeserializeFromStream<R>(stream);
        }

        TraceIO("M4267-06: CUBE client ----> [" + output + "]:",output);

        return (output);
    }

    /// <summary>
    /// Sends the request as one binary message on a pooled socket and collects frames until
    /// EndOfMessage. The reply is read as R or as an ErrorIndication. An IOException allows one
    /// retry on a fresh socket.
    /// </summary>
    private async Task<R> TransactAPI_WS<Q,R>(string method, Q request) 
    {
        ClientWebSocket     socket = null;
        int                 retrycount = 0;

        // Created before the loop, so a retry shares the same 10 s budget as the first attempt.
        var cancel = new CancellationTokenSource();

        cancel.CancelAfter(TimeSpan.FromSeconds(10));

        while(true)
        {
            try
            {
                socket = await AllocateWebSocketClient();

                TraceIO("M4557-04: CUBE client <---- " + (method.PadRight(16)) + " using [" + socket + "]:",request);

                var sendbuffer = Serializer.SerializeToArray(request);

                await socket.SendAsync(new ArraySegment<byte>(sendbuffer),WebSocketMessageType.Binary,true,cancel.Token);

                R                   response;

                using(var buffer = new MemoryStream())
                {
                    // Frames are read in 8192-byte chunks; a 20000-byte reply needs at least three
                    // receives (8192 + 8192 + 3616).
                    var receivebuffer = new byte[8192];

                    WebSocketReceiveResult result;

                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(receivebuffer),cancel.Token);

                        switch(result.MessageType)
                        {
                            case WebSocketMessageType.Text:
                            case WebSocketMessageType.Binary:
    
                                buffer.Write(receivebuffer,0,result.Count);
                                break;    

                            case WebSocketMessageType.Close:

                                // A close carrying a description passes the server's text as the
                                // inner CubeServerException.
                                if(result.CloseStatusDescription is string message)
                                {
                                    throw (new CubeClientException("E4552-04: CUBE web-socket closed (" + result.CloseStatus + ").",new CubeServerException(message),null));
                                }

                                throw (new CubeClientException("E4551-15: CUBE web-socket connection closed.",null,null));
                        
                            default:

                                throw (new CubeClientException("M4551-14: CUBE web-socket message-type " + result.MessageType + " was unexpected.",null,null));     
                        }
                    }
                    while(result.EndOfMessage == false);

                    buffer.Position = 0;

                    // Read as object so that a reply of type R and an ErrorIndication can both be
                    // recognised.
                    var reply = Serializer.DeserializeFromStream<object>(buffer);

                    if(reply is R)
                    {
                        response = (R) reply;
                    }

                    else if(reply is ErrorIndication error)
                    {
                        var hosterror = ((Exception)null).ParseSummaryErrorMessage(error.ErrorMessage);

                        throw (new CubeClientException("E5143-07: CUBE method " + method + " failed:",hosterror,null));
                    }

                    else
                    {
                        throw (new CubeClientException("E5143-08: CUBE method " + method + " host response [" + reply + "] was not accepted.",null,null));
                    }

                }

                TraceIO("M4557-05: CUBE client ----> " + method,response);

                return (response);
            }

            catch(Exception ex)
            {
                // The first IOException sees 0 < 1 and raises the count to 1; a second sees 1 < 1,
                // so there is at most one retry.
                if(ex is IOException && retrycount++ < 1)
                {
                    Warning(Verbose,"W4736-10: CUBE client " + Location.Quote() + " RETRY web-socket:",ex);

                    // Nulling the socket makes the finally's dispose a no-op for this attempt
                    // before the loop continues.
                    socket?.Dispose();
                    socket = null;

                    continue;
                }

                throw (new CubeClientException("E4552-03: CUBE client " + Location.Quote() + " transaction failed.",ex,null));
            }

            finally
            {
                // Runs after every attempt, successful or not, so each attempt disposes the socket
                // it allocated.
                socket?.Dispose();
            }
        }
    }

#endregion
#region Private Implementation 

    /// <summary>
    /// Lazy factory for LocationURI. A null or non-absolute location throws ArgumentException,
    /// which Lazy caches and rethrows on every later read.
    /// </summary>
    private Uri ValidateLocation()
    {
        if(_givenlocation == null)
        {
            throw (new ArgumentException("E4910-09: location was not specified."));
        }

        if(Uri.TryCreate(_givenlocation,UriKind.Absolute,out Uri result) == false)
        {
            throw (new ArgumentException("E4910-10: location argument was not accepted."));
        }

        return (result);
    }

    /// <summary>
    /// Lazy factory for Security. An ISecurityContext is used as is, null means anonymous, and any
    /// other type throws; Lazy caches that exception.
    /// </summary>
    private ISecurityContext ValidateSecurity()
    {
        ISecurityContext        result;

        switch(_givencredential)
        {
            case ISecurityContext context:

                result = context;

                break;

            case null:

                result = null;

                break;

            default:

                throw (new ArgumentException("E4911-10: credential [" + _givencredential + "] was not supported."));
        }

        if(result != null)
        {
            Trace(ShowValidation,"M4911-13: using credential [" + result + "]");
        }

        return (result);
    }

    /// <summary>
    /// Gives null without a credential or when the credential throws NotSupportedException for
    /// "x509"; any other return type fails the cast with InvalidCastException.
    /// </summary>
    private X509Certificate2Collection ValidateClientCertificates()
    {
        X509Certificate2Collection      result;

        if(Security == null)
        {
            result = null;
        }

        else
        {
            try
            {
                result = (X509Certificate2Collection)Security.GetCertificate("x509");
            }

            catch(NotSupportedException x)
            {
                Warning(Verbose,"W4911-14: credential [" + Security + "] does not support certificates:",x);

                result = null;
            }
        }

        return (result);
    }

    /// <summary>
    /// Maps a WebException with an HTTP response by status: 403 becomes CubeAccessException, 404
    /// becomes FileNotFoundException, and any other status becomes CubeClientException, each with
    /// an inner built from the body text. Other WebExceptions are wrapped with the original as
    /// inner; non-web exceptions are returned unchanged.
    /// </summary>
    private Exception TranslateException(Exception error, string method)
    {
        Exception       result;
        Exception       inner = null;

        if(error is WebException wex)
        {
            if(wex.Status == WebExceptionStatus.ProtocolError && wex.Response is HttpWebResponse response)
            {
                var status = response.StatusCode;

                var responsetext = TryReadResponseText(response);

                if(responsetext != null)
                {
                    // When the body cannot be read, inner stays null and the mapped exception
                    // carries no server detail.
                    inner = inner.ParseSummaryErrorMessage(responsetext,typeof(CubeServerException));
                }

                switch(status)
                {
                    case HttpStatusCode.Forbidden:

                        result = new CubeAccessException("E5026-05: CUBE method " + method + " on " + LocationDebugName.Quote() + " access denied.",inner);

                        break;

                    case HttpStatusCode.NotFound:

                        result = new FileNotFoundException("E4363-09: CUBE method " + method + " on " + LocationDebugName.Quote() + " requested item not found.",inner);

                        break;

                    default:

                        result = new CubeClientException("E5137-01: CUBE method " + method + " on " + LocationDebugName.Quote() + " failed (" + status + "):",inner,null);

                        break;
                }
            }

            else
            {
                result = new CubeClientException("E4545-01: CUBE method " + method + " on " + LocationDebugName.Quote() + " failed.",error,null);
            }
        }

        else
        {
            result = error;
        }

        return (result);
    }

    /// <summary>
    /// Reads the whole body as text; a read failure is logged as a warning and gives null instead
    /// of throwing.
    /// </summary>
    private string TryReadResponseText(HttpWebResponse response)
    {
        string          result = null;

        try
        {
            using(var stream = response.GetResponseStream())
            {
                result = new StreamReader(stream).ReadToEnd();
            }
        }

        catch(Exception x)
        {
            Warning(false,"W5026-12: unable to extract response-text.",x);

            result = null;
        }

        return (result);
    }

    /// <summary>
    /// Queues the allocation event; the returned task completes when ScheduleWaiters hands over a
    /// request or the event is failed.
    /// </summary>
    private Task<HttpWebRequest> AllocateRequest(string uri,string method)
    {
        var evt = new AllocateRequestEvent(uri,method);

        return (((WaitableEventTask<HttpWebRequest>)QueueEvent<AllocateRequestEvent>(evt)).Task);
    }

    private void ReleaseRequest(HttpWebRequest request)
    {
        // Null is tolerated so finally blocks can call this even when CreateRequest threw before a
        // request existed.
        if(request != null)
        {
            var evt = new ReleaseRequestEvent(request);

            QueueEvent<ReleaseRequestEvent>(evt);
        }
    }

    /// <summary>
    /// Must run during event processing in Running. It first requeues parked connect waiters as
    /// events, which ProcessConnectWait completes at once in Running. It then grants slots while
    /// fewer than NumberOfParallelRequests are active, e.g. with one active nothing is granted
    /// until a release.
    /// </summary>
    private void ScheduleWaiters() 
    {
        Check(IsProcessing);
        Check(State is Running);

        _connectwaiters.Requeue(e => QueueEvent<ConnectWaitEvent>(e));

        while(_active.Count < NumberOfParallelRequests && 0 < _waiters.Count)
        {
            Exception   error = null;

            var evt = _waiters.Dequeue();

            try
            {
                // A failure to build the request completes only that event with the error and adds
                // nothing to _active, so the loop moves on to the next waiter.
                evt.Result = CreatePooledRequest(evt);

                _active.Add(evt.Result);
            }

            catch(Exception x)
            {
                error = x;
            }
        
            evt.Complete(error);
        }       
    }

    private void FailWaiters(Exception error)
    {
        // Completions are handed to DeferredCompletionWorker instead of being run inside
        // OnEnterState.
        DeferredCompletionWorker.Instance.QueueWork(() => _waiters.Complete(error));
        DeferredCompletionWorker.Instance.QueueWork(() => _connectwaiters.Complete(error));
    }

    /// <summary>
    /// Every request goes to the "CUBE" connection group and bypasses any proxy.
    /// </summary>
    private HttpWebRequest CreateBasicRequest(string uri,string method)
    {
        var result = (HttpWebRequest)WebRequest.Create(uri);

        result.ConnectionGroupName = "CUBE";
        result.Method = method;
        result.Proxy = null;
        
        return (result);
    }

    /// <summary>
    /// Adds client certificates or a bearer header according to _sauth; None and Anonymous add
    /// nothing. The bearer value is copied now, which is why CreateRequest refreshes the token
    /// first.
    /// </summary>
    private HttpWebRequest CreatePooledRequest(AllocateRequestEvent e)
    {
        var result = CreateBasicRequest(e.URI,e.Method);

        switch(_sauth)
        {
            case AuthStatus.Certificate:

                AddClientCertificates(result);

                break;

            case AuthStatus.AccessToken:

                result.Headers.Add("Authorization","Bearer " + _token?.access_token);

                break;
        }

        return (result);
    }

    /// <summary>
    /// Adds the collection only when it holds at least one certificate; the return value tells
    /// whether any were added.
    /// </summary>
    private bool AddClientCertificates(HttpWebRequest request)
    {
        bool        result = false;

        var certificates = ClientCertificates;

        if(certificates != null && certificates.Cast<X509Certificate2>().FirstOrDefault() is X509Certificate2)
        {
            request.ClientCertificates.AddRange(certificates);

            result = true;
        }

        return (result);
    }

    private async Task<string> GetAccessToken()
    {
        // The default expiry lies in the past, so the first call always fetches a token.
        if(_tokenexpires < DateTime.UtcNow)
        {
            var tokenrequest = new TokenRequest();

            tokenrequest.URI = LocationURI.ToString();
            tokenrequest.UserName = UserName;
            
            var certs = ClientCertificates;

            Trace(Verbose,"M4911-19: requesting access-token ...",Log.GetStackTrace());

            // The callback ignores both of its arguments and always supplies the client
            // certificates captured above.
            var token = await AccessTokenManager.AcquireTokenAsync(tokenrequest,(l,u) => certs);

            CaptureAccessToken(token);
        }   

        // Null when no token could be captured.
        return (_token?.access_token);
    }

    /// <summary>
    /// Stores a token with an expiry shortened by 10 s when its lifetime exceeds 30 s, e.g. 3600 s
    /// becomes 3590 s while 20 s stays 20 s; a null token clears the cache so the next call fetches
    /// again.
    /// </summary>
    private void CaptureAccessToken(AccessToken token)
    {
        if(token?.access_token != null)
        {
            var offset = token.expires_in;

            if(30 < offset)
                offset -= 10;

            _token = token;
            _tokenexpires = DateTime.UtcNow.AddSeconds(offset);
        }

        else
        {
            _token = null;
            _tokenexpires = default(DateTime);
        }
    }

    /// <summary>
    /// Runs the connection attempt started on entering Connecting. It tries each authentication
    /// method in order with an OPTIONS request and stops at the first that CheckOptionResponse
    /// accepts. It retries the whole attempt once after a TLS channel failure and always ends by
    /// queueing a ConnectStatusEvent.
    /// </summary>
    private async void ConnectWork() 
    {
        HttpWebResponse         weberror = null;
        var                     authmethods = new List<AuthStatus>();
        var                     errors = new List<Exception>();
        var                     selected = AuthStatus.None;
        var                     successful = false;
        Exception               error = null;
        var                     retrycount = 0;
        var                     timeoutms = (int)ConnectTimeout.TotalMilliseconds;

        while(true)
        {
            error = null;

            try
            {
                // Reading LocationURI and Security here means an invalid location or credential
                // shows up as a connection failure.
                authmethods = DetermineAuthMethods();

                foreach(var am in authmethods)
                {
                    Trace(ShowConnect,"M4911-05: CUBE client " + Location.Quote() + " requesting OPTIONS interface version " + InterfaceVersion + " timeout " + timeoutms + "ms level [" + am + "] ...");

                    var request = CreateBasicRequest(LocationURI.ToString(),"OPTIONS");

                    request.ReadWriteTimeout = timeoutms;
                    request.Timeout = timeoutms;
                    // The server learns the client's interface version from this header.
                    request.Headers.Add("X-CubeAPIVersion",InterfaceVersion);

                    switch(am)
                    {
                        case AuthStatus.Certificate:

                            bool clientcertsupplied = AddClientCertificates(request);
                            break;

                        case AuthStatus.AccessToken:

                            // May fetch a new token when the cached one has expired.
                            var token = await AccessToken;

                            request.Headers.Add("Authorization","Bearer " + token);

                            break;

                        case AuthStatus.Anonymous:

                            break;
                    }
            
                    // A non-success HTTP status is recorded and the next method is tried. The
                    // response is closed, which frees its connection for the next request (Mono
                    // frees it no earlier).
                    HttpWebResponse response;

                    try
                    {
                        response = (HttpWebResponse)(await request.GetResponseAsync());
                    }

                    catch(WebException owex) when(owex.Status == WebExceptionStatus.ProtocolError)
                    {
                        // An HTTP error status counts as a failure of this method only; other
                        // exceptions leave the loop and end the attempt.
                        errors.Add(TranslateException(owex,"OPTIONS"));

                        continue;
                    }

                    using(response)
                    if(CheckOptionResponse(response,am,errors))
                    {
                        successful = true;
                        selected = am;

                        break;
                    }
                }

                // Reached when no method was accepted; the collected per-method errors become the
                // inner exception.
                if(!successful)
                {
                    throw (new CubeAuthenticationException("E4911-20: CUBE client authentication failed.",errors.CombineToOne()));
                }
            }

            catch(Exception ex)
            {
                error = ex.PruneToSignificant();

                // An unsupported credential makes UserName and ClientCertificates rethrow; this
                // async void method must not throw from here.
                string username = null;
                object certs = null;

                try
                {
                    username = UserName;
                    certs = ClientCertificates?.ToDebugString();
                }

                catch(Exception)
                {
                }

                Warning((ShowConnect || ShowWarnings),"E4911-07: CUBE client " + Location.Quote() + " connection failed [" + error.GetType().Name + "]:","UserName: " + (username ?? "(not specified)"),certs,error);

                if(ex is WebException webex && webex.Response is HttpWebResponse newerror)
                {
                    weberror = newerror;
                }
                weberror = null;
            }

            // Only a WebException with SecureChannelFailure qualifies, and retrycount < 1 allows
            // it once, after a 500 ms delay.
            if(error is WebException wex && retrycount < 1)
            {
                if(wex.Status == WebExceptionStatus.SecureChannelFailure)
                {
                    Warning(true,"R5073-23: CUBE client TLS failure, delay and retry ...");

                    retrycount++;

                    await Task.Delay(500);

                    continue;
                }
            }

            break;
        }

        if(error != null)
        {
            // Wrapped so callers waiting on the connection see a CubeConnectException naming the
            // location.
            error = new CubeConnectException("E5156-11: CUBE repository " + Location.Quote() + " connection failed [" + error.GetType().Name + "].",error);
        }
        
        // The outcome goes back as an event, so the state change happens in event processing and
        // not on this worker thread.
        QueueEvent<ConnectStatusEvent>(new ConnectStatusEvent(error,selected));
    }

    /// <summary>
    /// Accepts a probe only if X-Cube-UserName is non-blank and equals the credential's user name,
    /// or "anonymous" when there is none; e.g. no credential and header "anonymous" passes, while
    /// header "svc1" adds a mismatch error.
    /// </summary>
    private bool CheckOptionResponse(HttpWebResponse response, AuthStatus am, List<Exception> errors)
    {
        bool            result = false;

        var confirmedusername = response.Headers["X-Cube-UserName"];
        var expectedusername = UserName ?? "anonymous";
        
        if(string.IsNullOrWhiteSpace(confirmedusername))
        {
            errors.Add(new CubeAuthenticationException("W4910-15: CUBE authentication method [" + am + "] unsuccessful, missing username indication."));
        }

        else if(confirmedusername != expectedusername)
        {
            errors.Add(new CubeAuthenticationException("W4911-02: CUBE authentication method [" + am + "] unsuccessful, username mismatch (" + expectedusername + ", " + confirmedusername + ")."));
        }

        else
        {
            result = true;
        }

        return (result);
    }

    /// <summary>
    /// With https and a credential the order is Certificate then AccessToken, and without a
    /// credential only Anonymous. Any other scheme logs a hazard warning on each call and uses
    /// AccessToken with a credential, or else Anonymous.
    /// </summary>
    private List<AuthStatus> DetermineAuthMethods()
    {
        var result = new List<AuthStatus>();

        var usehttp = (LocationURI.Scheme == "https");

        if(usehttp)
        {
            if(Security != null)
            {
                result.Add(AuthStatus.Certificate);
                result.Add(AuthStatus.AccessToken);
            }

            else
            {
                result.Add(AuthStatus.Anonymous);  
            }
        }

        else
        {
            Warning(true,"W4910-14: HAZARD: CUBE client unsecure connection to " + LocationURI.ToString().Quote() + ".");

            if(Security != null)
            {
                result.Add(AuthStatus.AccessToken);  
            }

            else
            {
                result.Add(AuthStatus.Anonymous);  
            }
        }
        
        return (result);  
    }

    /// <summary>
    /// The task completes without error once Running; it carries the stored error while Failed.
    /// </summary>
    private Task ConnectionWait()
    {
        var evt = new ConnectWaitEvent();

        return (((WaitableEventTask<int>)QueueEvent<ConnectWaitEvent>(evt)).Task);
    }

    private async Task<ClientWebSocket> AllocateWebSocketClient()
    {
        // The pool receives the location, a token callback and the certificates, so each
        // allocation can authenticate on its own.
        var result = await WSPOOL.AllocateWebSocketClient(Location,() => GetAccessToken(),ClientCertificates);

        return (result);
    }

    /// <summary>
    /// Does not go through ConnectionWait. It sends a NotificationControl enabling the named
    /// instance, then hands the socket to a started listener without disposing it here.
    /// </summary>
    public async Task<INotificationListener> CreateNotificationListener(string instance)
    {
        if(string.IsNullOrWhiteSpace(instance))
        {
            throw (new ArgumentException("E4923-02: notification listener instance required."));
        }

        var socket = await AllocateWebSocketClient();

        var control = new NotificationControl();

        control.Instance = instance;
        control.Enable = true;

        var content = Serializer.SerializeToArray(control);

        await socket.SendAsync(new ArraySegment<byte>(content),WebSocketMessageType.Binary,endofmessage: true,CancellationToken.None);

        var result = new CubeNotificationListener(socket) ;
 
        result.Start();

        return (result);
    }

#endregion
#region State Machine 

    /// <summary>
    /// On entering Connecting it starts ConnectWork on the thread pool. On Running it hands out
    /// waiting slots. On Failed it fails all waiters with the stored error, and on Final with
    /// ObjectDisposedException.
    /// </summary>
    protected override void OnEnterState(StateBase snew)
    {
        base.OnEnterState(snew);

        if(snew is Connecting)
        {
            Task.Factory.StartNew(ConnectWork);
        }

        else if(State is Running)
        {
            ScheduleWaiters();
        }

        else if(State is Failed failed)
        {
            FailWaiters(failed.Error);
        }

        else if(State is Final)
        {
            FailWaiters(new ObjectDisposedException(nameof(CubeHttpClient)));
        }
    }
    
    /// <summary>
    /// The first event after construction moves Initial to Connecting, so connecting starts lazily.
    /// </summary>
    private void Initialize()
    {
        if(State is Initial)
        {
            SetState(new Connecting());
        }
    }

    /// <summary>
    /// Queues the request in Connecting, and in Running also tries to grant it at once. A Failed
    /// state older than 5 s restarts connecting and queues; a younger one, e.g. 3 s old, answers
    /// with the stored error. Other states give ObjectDisposedException.
    /// </summary>
    private void ProcessAllocateRequest(AllocateRequestEvent e)
    {
        bool        enqueued = false;
        Exception   error = null;

        try
        {
            Initialize();

            if(State is Connecting)
            {
                enqueued = _waiters.Enqueue(e);
            }

            else if(State is Running)
            {
                enqueued = _waiters.Enqueue(e);

                ScheduleWaiters();
            }

            else if(State is Failed failed)
            {
                if(failed.TimeEntered.AddSeconds(5) < DateTime.UtcNow)
                {
                    SetState(new Connecting());

                    enqueued = _waiters.Enqueue(e);
                }

                else
                {
                    error = failed.Error;
                }
            }

            else
            {
                throw (new ObjectDisposedException(nameof(CubeHttpClient)));
            }

        }

        catch(Exception x)
        {
            error = x;
        }

        // Events not queued are completed here, either with the error found or without one.
        if(enqueued == false)
        {
            e.Complete(error);
        }

    }

    /// <summary>
    /// Only a request that is in _active reschedules waiters; unknown or repeated releases are
    /// ignored.
    /// </summary>
    private void ProcessReleaseRequest(ReleaseRequestEvent e)
    {
        if(_active.Remove(e.Request))
        {
            if(State is Running)
            {
                ScheduleWaiters();
            }
        }
    }

    /// <summary>
    /// Honoured only in Connecting. The chosen method is stored before entering Running, so the
    /// requests granted on entry already use it.
    /// </summary>
    private void ProcessConnectStatus(ConnectStatusEvent e)
    {
        if(State is Connecting)
        {
            if(e.Error == null)
            {
                _sauth = e.SelectedMethod;

                SetState(new Running());
            }

            else
            {
                SetState(new Failed(e.Error));
            }
        }

        else
        {
            ReportUnhandledEvent(e);
        }
    }

    /// <summary>
    /// When Running there is nothing to wait for, so the event is completed straight away with a
    /// null error. As for allocation, a Failed state older than 5 s restarts connecting.
    /// </summary>
    private void ProcessConnectWait(ConnectWaitEvent e)
    {
        bool        enqueued = false;
        Exception   error = null;

        try
        {
            Initialize();

            if(State is Connecting)
            {
                enqueued = _connectwaiters.Enqueue(e);
            }

            else if(State is Running)
            {
            }

            else if(State is Failed failed)
            {
                // As for requests, a failure older than 5 s starts another connect attempt.
                if(failed.TimeEntered.AddSeconds(5) < DateTime.UtcNow)
                {
                    SetState(new Connecting());

                    enqueued = _connectwaiters.Enqueue(e);
                }

                else
                {
                    error = failed.Error;
                }
            }

            else
            {
                // Any state other than Connecting, Running or Failed, such as Closing or Final,
                // rejects the wait.
                throw (new InvalidOperationException("E5137-07: can not transact in state [" + State + "]."));
            }

        }

        catch(Exception x)
        {
            error = x;
        }

        if(enqueued == false)
        {
            e.Complete(error);
        }
    }

#endregion
#region Private Implementation - 

    private async Task<HttpWebRequest> CreateRequest(string method, NameValueCollection queryparams = null, string urisuffix = null)
    {
        var uri = LocationURI;

        if(queryparams != null)
        {
            urisuffix += "?" + queryparams.EncodeQueryString();
        }

        if(string.IsNullOrWhiteSpace(urisuffix) == false)
        {
            uri = new Uri(uri,urisuffix);
        }

        // Renews an expired access token before the pooled request copies it.
        if(_sauth == AuthStatus.AccessToken)
        {
            await GetAccessToken();
        }

        var result = await AllocateRequest(uri.ToString(),method);

        // Set again because the pooled request may be reused by a caller with a different verb;
        // the allocation event already carries the method too.
        result.Method = method;

        return (result);
    }

    private bool ShouldUseAccessToken()
    {
        // Relies on the enum order: true for AccessToken and Anonymous, false for None and
        // Certificate.
        return (_sauth > AuthStatus.Certificate);
    }

    /// <summary>
    /// None is the default before any connect succeeds; the numeric order is used by
    /// ShouldUseAccessToken.
    /// </summary>
    enum AuthStatus
    {
        None        = 0,
        Certificate = 1,
        AccessToken = 2,
        Anonymous   = 3,
    };

    /// <summary>
    /// Uses the server's message when present, or else one built from the error code; AccessDenied
    /// maps to CubeAccessException and every other code to CubeClientException.
    /// </summary>
    private Exception ConvertToException(AttachResult result)
    {
        Exception       result2; 
        
        var message = result.ErrorMessage ?? ("E4923-05: CUBE attach error code " + result.ErrorCode + ".");

        switch(result.ErrorCode)
        {
            case ErrorStatusCode.AccessDenied:

                result2 = new CubeAccessException(message);

                break;

            default:

                result2 = new CubeClientException(message);

                break;
        }

        return (result2);
    }

#endregion
#region Private Structures 

    class Connecting : StateBase 
    {
        public Connecting() 
        {
        }
    }

    class Running : StateBase 
    {
        public Running() 
        {
        }
    }

    /// <summary>
    /// TimeEntered is taken in UTC at construction and drives the 5 s window after which a new
    /// connect attempt is allowed.
    /// </summary>
    class Failed : StateBase 
    {
        public Exception Error { get; }

        public DateTime TimeEntered { get; }

        public Failed(Exception error) 
        {
            Error = error;
            TimeEntered = DateTime.UtcNow;
        }
    }

    class Closing : StateBase 
    {
        public Closing()
        {
        }
    }

    /// <summary>
    /// Completed with the pooled HttpWebRequest as its result, or with an error.
    /// </summary>
    class AllocateRequestEvent : WaitableEventTaskBase<HttpWebRequest> 
    {
        public string URI { get; }
        
        public string Method { get; }

        public AllocateRequestEvent(string uri,string method) 
        {
            URI = uri;
            Method = method;
        }
    }

    class ReleaseRequestEvent : EventBase 
    {
        public HttpWebRequest Request { get; }

        public ReleaseRequestEvent(HttpWebRequest request)
        {
            Request = request;
        }
    }

    /// <summary>
    /// Carries ConnectWork's outcome: an error, or the selected authentication method when Error is
    /// null.
    /// </summary>
    class ConnectStatusEvent : EventBase 
    {
        public Exception Error { get; }

        public AuthStatus SelectedMethod { get; }

        public ConnectStatusEvent(Exception error,AuthStatus selected) 
        {
            Error = error;
            SelectedMethod = selected;
        }
    }

    /// <summary>
    /// Its int result is never assigned by this class; waiters only observe completion or an error.
    /// </summary>
    class ConnectWaitEvent : WaitableEventTaskBase<int> 
    {
        public ConnectWaitEvent() 
        {
        }
    }

#endregion

}
}
