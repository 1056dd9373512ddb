using System;
using System.IO;
using System.Net;

using Communication.Client.DAV.Data;

namespace Communication.Client.DAV
{
    /// <summary>
    /// A client of one DAV server: builds the HTTP requests to the server's URL and reads
    /// resources below it.
    /// </summary>
    public class DAVClient
    {
        /// <summary>
        /// The cookies of this client, used unless a derived class supplies its own.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();

        /// <summary>
        /// The server's base URL.
        /// </summary>
        public string URL { get; }

        public DAVClient(string uri)
        {
            URL = uri ?? throw new ArgumentNullException(nameof(uri));
        }

        /// <summary>
        /// Creates a request of the method to the URL, carrying this client's cookies.
        /// </summary>
        protected HttpWebRequest CreateRequest(string method, string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = method;
            request.CookieContainer = AcquireCookieContainer();

            return request;
        }

        /// <summary>
        /// Gets the cookie container for the requests of this client.
        /// </summary>
        protected virtual CookieContainer AcquireCookieContainer() => _cookies;

        /// <summary>
        /// Reads the resource at the path below the URL; an error status throws a WebException.
        /// The caller disposes the stream.
        /// </summary>
        public Stream Get(string path, out DAVHeadInfo head)
        {
            var request = CreateRequest("GET", URL.TrimEnd('/') + "/" + path.TrimStart('/'));
            var response = (HttpWebResponse)request.GetResponse();

            head = new DAVHeadInfo(response);

            return response.GetResponseStream();
        }
    }
}
