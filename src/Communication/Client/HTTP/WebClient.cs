using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Common;
using Communication.Diagnostics;

namespace Communication.Client.HTTP;

/// <summary>
/// Represents an HTTP client.
/// </summary>
public class WebClient
{
    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="WebClient"/> class.
    /// </summary>
    public WebClient()
    {
        // Requests time out after 15 seconds unless the caller changes Timeout; CreateRequest
        // converts it to milliseconds.
        this.Timeout = 15.0;                                            // SET DEFAULT TIMEOUT.
    }

    #endregion
    #region Trace

    /// <summary>
    /// Gets the verbose.
    /// </summary>
    protected bool Verbose =>
        ClassTrace.IsTraceEnabled(typeof(WebClient));

    #endregion
    #region Properties

    /// <summary>
    /// Gets the content type of the response.
    /// </summary>
    public string ResponseContentType
    {
        get;
        protected set;
    }

    /// <summary>
    /// Gets or sets the timeout in seconds.
    /// </summary>
    public double Timeout
    {
        get;
        set;
    }

    /// <summary> Gets or sets the user agent. </summary>
    public string UserAgent
    {
        get;
        set;
    }

    #endregion
    #region Methods

    /// <summary>
    /// Opens a stream representing the downloaded data from the provided
    /// address.
    /// </summary>
    public Stream OpenRead(Uri uri)
    {
        var stream = default(Stream);
        var stopwatch = Stopwatch.StartNew();

        // Status codes other than success make GetResponse throw a WebException before the status
        // check below runs, so that check mostly catches other 2xx and 3xx results.
        var request = CreateRequest(uri);
        var response = (HttpWebResponse)request.GetResponse();
        if (response.StatusCode == HttpStatusCode.OK)
        {
            this.ResponseContentType = response.ContentType;
            // The response is not disposed here because the returned stream belongs to it; the
            // caller must dispose the stream to release the connection.
            stream = response.GetResponseStream();
        }
        else
            throw new ApplicationException(
                "E2310-05: WEB client unexpected status " +
                $"({response.StatusCode}).");

        stopwatch.Stop();
        // Calls slower than 2 seconds are always logged, even with tracing off; verbose tracing
        // logs every call.
        if ((this.Verbose) || (2.0 < stopwatch.Elapsed.TotalSeconds))
            Log.CreateDebug().
                WithHeader(
                    $"M3349-15: web client {uri.Host.Quote()} status " +
                    $"{response.StatusCode} took " +
                    $"{stopwatch.Elapsed.TotalSeconds:0.000}s.").
                WithData(uri.ToString()).
                Submit();

        return stream;
    }

    /// <summary>
    /// Uploads the specified name/value collection values.
    /// </summary>
    public byte[] UploadValues(Uri uri, NameValueCollection data)
    {
        // Stays null only if an exception is thrown, because every non-OK status throws before
        // return.
        var values = default(byte[]);
        var stopwatch = Stopwatch.StartNew();

        // CONFIGURE REQUEST

        var request = CreateRequest(uri);
        // Method and ContentType must be set before GetRequestStream, since the request headers
        // are sent when the stream is opened.
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";

        // WRITE REQUEST CONTENT.

        using (var stream = request.GetRequestStream())
            stream.Write(UriConverter.EncodeQueryString(data).ToUTF8());

        using (var response = (HttpWebResponse)request.GetResponse())
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                this.ResponseContentType = response.ContentType;
                using (var stream = response.GetResponseStream())
                {
                    using (var mstream = new MemoryStream())
                    {
                        // The body is buffered so the response can be disposed before returning; a
                        // large response is held fully in memory.
                        stream.CopyTo(mstream);
                        values = mstream.ToArray();        // GET FROM MEMORY STREAM TO BUFFER.
                    }
                }
            }
            else
                throw new ApplicationException(
                    "E2310-05: WEB client unexpected status " +
                    $"({response.StatusCode}).");

            // Timing stops after the body is read, so the logged duration includes the download,
            // unlike OpenRead which stops before reading.
            stopwatch.Stop();
            if ((this.Verbose) || (2.0 < stopwatch.Elapsed.TotalSeconds))
                Log.CreateDebug().
                    WithHeader(
                        $"M3349-15: web client {uri.Host.Quote()} status " +
                        $"{response.StatusCode} took " +
                        $"{stopwatch.Elapsed.TotalSeconds:0.000}s.").
                    WithData(uri.ToString()).
                    Submit();
        }

        return values;
    }

    /// <summary>
    /// Transacts the JSON.
    /// </summary>
    /// <param name="uri">     The URI.     </param>
    /// <param name="jsonin">  The JSON in. </param>
    /// <param name="authorization">The upstream authorization</param>
    /// <returns> A string. </returns>
    public string TransactJson(Uri uri, string jsonin, string authorization = null)
    {
        var result = default(string);
        // Declared outside the try so the finally block can dispose it when reading the body
        // throws.
        HttpWebResponse response = null;

        try {
            var request = CreateRequest(uri);
            request.Method = "POST";
            if (authorization is not null)
                request.Headers.Add("Authorization", authorization);
            request.ContentType = "application/json";

            using (var writer = new StreamWriter(request.GetRequestStream(), Encoding.UTF8))
                writer.Write(jsonin);

            // There is no status check here, unlike the other methods; a non-success status
            // reaches the caller as the WebException thrown by GetResponse.
            response = (HttpWebResponse)request.GetResponse();
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                result = reader.ReadToEnd();
        } finally {
            response?.Dispose();
        }
        return result;
    }

    /// <summary>
    /// Creates the specified URI web request.
    /// </summary>
    /// <param name="uri"> URI of the resource.  </param>
    /// <returns> The new request. </returns>
    protected virtual HttpWebRequest CreateRequest(Uri uri)
    {
        var request = WebRequestFactory.CreateHttpRequest(uri, this);

        request.CookieContainer = this.GetCookieContainer();
        request.AllowAutoRedirect = true;
        // Timeout is in seconds and HttpWebRequest expects milliseconds, so 15.0 becomes 15000;
        // values above about 2147483 seconds overflow int.
        request.Timeout = (int)(this.Timeout * 1000.0);
        // A null proxy sends requests directly and skips the system proxy lookup.
        request.Proxy = null; // SET TO PREVENT AUTODETECT OF PROXY BY DEFAULT.
        // When UserAgent is null, the request keeps its default, which sends no User-Agent header.
        if (this.UserAgent is not null)
            request.UserAgent = this.UserAgent;

        return request;
    }

    /// <summary>
    /// Gets the cookie container.
    /// </summary>
    /// <remarks>
    /// The base WebClient implementation uses a new cookie container for each
    /// HTTP client request. If cookies are required for the specific client
    /// implementation this method can be overridden to reference a cookie
    /// container that should be used.
    /// </remarks>
    /// <returns> The cookie container to be used for the request. </returns>
    protected virtual CookieContainer GetCookieContainer() =>
        new();

    #endregion
}
