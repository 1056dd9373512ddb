using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Common;
using Communication.Client.DAV;
using Communication.Client.DAV.Data;
using Security.Streams;

namespace DORLERIA.Web.DAV
{
    /// <summary>
    /// Provides implementation of a namespace exposed through 
    /// a DAV service on the Internet.
    /// </summary>
    public class DAVNamespaceClient
        : DAVClient
    {
        /// <summary>
        /// The container exclusively holding HTTP cookies accumulated
        /// from communications to the servers of this namespace.
        /// </summary>
        private readonly CookieContainer _cookies;

        /// <summary>
        /// Initialize a new instance of this object on an Internet resource.
        /// </summary>
        /// <param name="uri">The Internet URI.</param>
        /// <param name="cookies">A container for HTTP cookies used with DAV servers.</param>
        public DAVNamespaceClient(string uri, CookieContainer cookies)
            : base(uri)
        {
            _cookies = cookies;
        }

        /// <summary>
        /// Gets a textual representation of the instance.
        /// </summary>
        /// <returns>A textual representation of the instance.</returns>
        public override string ToString() => this.GetType().Name;
        /// <summary>
        /// Tripwire diagnostic message for in-code tracing.
        /// </summary>
        /// <param name="message"></param>
        protected void Trace(string message)
        {
            Log.CreateDebug()
                .WithHeader("[{0,-30}] {1}", this, message)
                .Submit();
        }

        /// <summary>
        /// Transmits a request for DAV capabilities (via the 'OPTIONS' method).
        /// </summary>
        /// <returns>A list of available commands.</returns>
        /// <exception cref="InvalidOperationException" />
        public DAVOptionsResult Options()
        {
            HttpWebRequest request;
            HttpWebResponse response;

            DAVOptionsResult result = new DAVOptionsResult();

            try
            {
                request = CreateRequest("OPTIONS", URL);
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception badNews)
            {
                // An HTTP error status arrives as a WebException that still carries a response;
                // that response is used so its status can be logged.
                if (badNews is WebException e
                    && e.Response is HttpWebResponse failureResponse)
                {
                    response = failureResponse;
                }
                else
                {
                    // Failures without any HTTP response, such as name resolution or timeouts, are
                    // passed on to the caller.
                    throw;
                }
            }

            // Only a 200 reply is checked for the DAV header; any other status reports no DAV
            // support.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                if (response.GetResponseHeader("DAV") is string header)
                {
                    result = ExtractDavHeader(header);
                }
            }

            Trace(
                "M3423-04: DAV server " + base.URL.Quote() + " does" + (result.IsSupported ? "" : " not") + " support DAV extensions (" + ((int)response.StatusCode).ToString() + ")." );
            // Reading the body to the end and then disposing the stream releases the response so
            // its connection can be reused.
            using (Stream input = response.GetResponseStream())
            using (Stream output = new NullWriteStream())
            {
                input.CopyTo(output);
            }

            return result;
        }

        /// <summary>
        /// Finds and extracts the DAV results header from the headers provided.
        /// </summary>
        /// <param name="argument"></param>
        /// <returns></returns>
        private DAVOptionsResult ExtractDavHeader(string argument)
        {
            var unknownOptions = new HashSet<string>();
            var result = new DAVOptionsResult();
            // Values are not trimmed, so "1, 2" gives " 2", and only an exact "1" counts; for
            // example "1,2" sets IsSupported and logs "2".
            var davInfo = argument.Split(
                new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries);

            foreach (var option in davInfo)
            {
                switch (option)
                {
                    case "1":
                        result.IsSupported = true;
                        break;

                    default:
                        Trace("M3423-03: DAV option identifier " + option.Quote() + " was not used.");
                        // Unrecognised identifiers are collected here but never returned to the
                        // caller.
                        unknownOptions.Add(option);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Acquires the cookie container for the URI.
        /// </summary>
        /// <returns>A container of cookies for this namespace connection.</returns>
        /// <summary>
        /// Sends a request of the method for the path below the URL, with the content as its body;
        /// an error status throws a WebException.
        /// </summary>
        public HttpStatusCode Send(string method, string path, Stream content = null)
        {
            var request = CreateRequest(method, URL.TrimEnd('/') + "/" + path.TrimStart('/'));
            if (content != null)
            {
                using (var body = request.GetRequestStream())
                {
                    content.CopyTo(body);
                }
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Trace("M3423-05: " + method + " " + path.Quote() + " => " + ((int)response.StatusCode).ToString() + ".");
                return response.StatusCode;
            }
        }

        protected override CookieContainer AcquireCookieContainer()
        {
            //  If cookies are known by namespace in globals, use.
            if (_cookies is CookieContainer result)
            {
                return result;
            }

            //  Delegate to base class implementation.
            return base.AcquireCookieContainer();
        }
    }
}
