/*
 * Exception types that the HTTP server code raises for header parsing, configuration, timeouts,
 * termination, busy state, unmapped paths, session authentication and WebSocket errors. Most pass
 * a message straight to the base class, and a few build a fixed coded message themselves.
 * HttpStatusConverter turns ServerBusyException into status 503 and UriNotMappedException into
 * 404.
 */
using System;
using Common;
using Communication.Interfaces;

namespace Communication.Exceptions
{
    public class HttpContextTerminatedException : Exception
    {
        public HttpContextTerminatedException(string message)
            : base(message)
        {

        }
    }

    [Serializable]
    public class HttpHeaderFormatException : Exception
    {
        /// <summary>
        /// The numeric code is placed inside the text, so code 7 gives a message ending in "(7).".
        /// </summary>
        public HttpHeaderFormatException(int code) : base("E2388-02: HTTP header format error (" + code.ToString() + ").")
        {

        }

        public HttpHeaderFormatException(string message) : base(message)
        {

        }
    }

    public class HttpServerConfigurationException : Exception
    {
        public HttpServerConfigurationException()
        {

        }

        public HttpServerConfigurationException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }

    public class HttpServerErrorException : Exception
    {
        public HttpServerErrorException(string message) : base(message)
        {

        }
    }
    
    public class HttpServerTerminatedException : Exception
    {
        public HttpServerTerminatedException(string message) : base(message)
        {

        }
    }
    
    public class HttpServerTimeoutException : Exception
    {
        public HttpServerTimeoutException(string message) : base(message)
        {

        }
    }

    [Serializable]
    public class ServerBusyException : Exception
    {
        public ServerBusyException() : base("server is busy.")
        {

        }
    }

    public class ServerSecurityException : Exception
    {
        public ServerSecurityException(string message, Exception inner = null) : base(message, inner)
        {

        }
    }
    
    [Serializable]
    public class UriNotMappedException : Exception
    {
        /// <summary>
        /// The path is wrapped by the Quote extension from Common before it goes into the message.
        /// </summary>
        public UriNotMappedException(string uri) : base("E2075-06: no handler associated with virtual path " + uri.Quote() + ".")
        {

        }
    }
    
    public class WebSessionAuthenticationException : AggregateException
    {
        /// <summary>
        /// A null array is replaced by an empty one because AggregateException rejects a null
        /// exception array with ArgumentNullException.
        /// </summary>
        public WebSessionAuthenticationException(string message, Exception[] inner = null) : 
            base(message, inner ?? new Exception[0])
        {

        }
    }

    public class WebSocketServerException : Exception
    {
        public WebSocketServerException(string message) : base(message)
        {

        }
    }
    
}
