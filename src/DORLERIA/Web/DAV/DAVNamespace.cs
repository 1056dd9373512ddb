using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using DORLERIA.Content;
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using Common;

namespace DORLERIA.Web.DAV
{
    /// <summary>
    /// Provides implementation of a namespace exposed through 
    /// a DAV service on the Internet.
    /// </summary>
    public partial class DAVNamespace
        : INamespaceIO
        , INamespaceWithURI
    {
        #region Fields
        /// <summary>
        /// The internet URI where the DAV server resides.
        /// </summary>
        private Uri _uri = null;
        /// <summary>
        /// Built lazily so that the server is only contacted on first use of Client, by which time
        /// Open must have set the URI.
        /// </summary>
        private readonly Lazy<DAVNamespaceClient> _client;
        #endregion

        /// <summary>
        /// Gets a client used to access the server.
        /// </summary>
        protected DAVNamespaceClient Client => _client.Value;
        /// <summary>
        /// Gets the container of cookies associated with the connection.
        /// </summary>
        protected CookieContainer Cookies
        {
            // Never assigned in the shown code, so it stays null and the client falls back to the
            // base class cookie container.
            get;
        }
        /// <summary>
        /// Gets the URI for the DAV server.
        /// </summary>
        public string URI => _uri?.ToString();

        /// <summary>
        /// Creates or obtains an instance of a DAV disk-based namespace.
        /// </summary>
        public DAVNamespace()
        {
            // The factory runs once; if it throws, Lazy caches that exception and every later
            // access to Client rethrows it, even after Open sets a URI.
            _client = new Lazy<DAVNamespaceClient>(ValidateClient);
        }

        /// <summary>
        /// Tripwire diagnostic message for in-code tracing.
        /// </summary>
        /// <param name="message"></param>
        protected void Trace(string message)
        {
            Log.CreateDebug()
                .WithSeverity(LogSeverity.Debug)
                .WithHeader("[{0,-30}] {1}", this, message)
                .Submit();
        }

        /// <summary>
        /// Validates the client.
        /// </summary>
        /// <returns></returns>
        private DAVNamespaceClient ValidateClient()
        {
            // Open must run before the client is first used, otherwise there is no server address
            // to connect to.
            if (null == _uri)
            {
                throw new InvalidOperationException("E3423-02: DAV namespace URI required.");
            }

            var client = new DAVNamespaceClient(_uri.ToString(), Cookies);
            // Sends OPTIONS once at creation; only transport failures with no HTTP response throw
            // here, while an error status still yields a client.
            client.Options();
            return client;
        }

        /// <summary>
        /// Prepares to read from or write to the namespace store.
        /// </summary>
        /// <param name="uri">Describes the resource to access 
        /// within this namespace.</param>
        /// <param name="remainder">The unconsumed part of the Uri
        /// that was NOT used to select this namespace.</param>
        /// <returns>An interface for accessing this namespace.</returns>
        public INamespaceIO Open(Uri uri, out string[] remainder)
        {
            var uriString = UriConverter.ConstructHostUri(uri);
            // The full segment list is handed back as the remainder; nothing is removed from it
            // here.
            remainder = uri.Segments;
            // Replaces the server address each time, but a client already created keeps the
            // address it was built with.
            _uri = new Uri(uriString);

            Trace(
                "open " +
                _uri.ToString().Quote() +
                " => [" +
                this +
                "].");
            // Returns the same instance, so every open shares one address and one client.
            return this;

        }

        /// <summary>
        /// Reads a set of elements from a name service store.
        /// </summary>
        /// <param name="query">An argument giving a set of element names to read.
        /// The arguments determine whether to consider specified elements to include
        /// or exclude from consideration.</param>
        /// <returns>The content found for the specified resource.</returns>
        public ChangeSet Read(ReadOptions query = default)
        {
            var result = new ChangeSet();

            try
            {
                //
                //  Case:   Request to include self
                //
                if (query.IncludeSelf)
                {
                    Change element = default;

                    //  Prepare to read element
                    {
                        // An empty path yields null here and is treated as the root below.
                        var name = query.Path.LastOrDefault();
                        if (null != name)
                        {
                            // A null result means the server refused the GET as it does for a
                            // folder; any other failed GET throws.
                            var content = OpenRelative(query.Path);
                            if (null != content)
                            {
                                element = ChangeSetFactory
                                    .File(name)
                                    .WithContent(content);
                            }
                            else
                            {
                                element = ChangeSetFactory
                                    .Directory(name);
                            }

                        }

                        //  Ensure element is not null (in case of root)
                        if (null == element)
                        {
                            // The root has no last segment to name it, so it is given the fixed
                            // name "$".
                            element = ChangeSetFactory
                                .Directory("$");
                        }
                    }

                    //  The element is selected.
                    result.AddElement(element);
                }

                // Only runs on success; failures are logged in the handler below and rethrown
                // unchanged.
                Trace(
                    "read " +
                    query.Path.ToPath().Quote() +
                    ":\n" +
                    result.ToDebugString());

            }
            catch (Exception badThing)
            {
                Trace(
                    "read " +
                    query.Path.ToPath().Quote() +
                    ": " +
                    badThing.Message);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Opens a path within the DAV server.
        /// </summary>
        /// <param name="path">An array of the path specifically within the DAV server.</param>
        /// <returns>Returns a <see cref="IStreamContent"/> to access the retrieved content on-time.</returns>
        private IStreamContent OpenRelative(string[] path)
        {
            IStreamContent content = null;
            MemoryStream ms;
            Communication.Client.DAV.Data.DAVHeadInfo head;

            var serverPathname = path.ToPath();

            // The whole body is buffered in memory, so memory use grows with file size.
            ms = new MemoryStream();
            try
            {
                //  Force entire content into dedicated buffer because there is not otherwise a way to dipose the stream.
                using (Stream inputStream = Client.Get(serverPathname, out head))
                {
                    // Copying leaves the buffer positioned at its end.
                    inputStream.CopyTo(ms);
                }
                content = new AdHocStreamContent(ms, true);
                Trace("OpenRelative(" + serverPathname + ") -> " + head.ContentType + ": " + ms.Length.ToString() + " bytes");
            }
            catch (Exception badThing)
            {
                // A GET refused with 403, 405 or 501, as servers answer it on a collection, is
                // taken to mean a folder; other errors are logged here and passed on to the caller.
                Trace("OpenRelative(" + serverPathname + ") -> error: " + badThing.Message);
                ms.Dispose();
                var status = ((badThing as WebException)?.Response as HttpWebResponse)?.StatusCode;
                if (!(status == HttpStatusCode.Forbidden || status == HttpStatusCode.MethodNotAllowed || status == HttpStatusCode.NotImplemented))
                    throw;
            }

            return content;
        }
    }
}
