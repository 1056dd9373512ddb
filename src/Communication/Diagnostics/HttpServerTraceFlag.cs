/*
 * Declares empty marker classes used as types to switch diagnostics on: ClientWebSocket passes
 * typeof of the three WebSocketClient flags to ClassTrace.IsTraceEnabled. Each class has just a
 * parameterless constructor, so its type identity is the whole signal. Some are grouped under
 * HttpServerTraceFlag or WebSocketProtocolTraceFlag; others derive directly from object.
 */
namespace Communication.Diagnostics
{
    /// <summary>
    /// Abstract with a protected constructor, so it is never instantiated itself and only groups
    /// the HttpServer and HttpContext flags that derive from it.
    /// </summary>
    public abstract class HttpServerTraceFlag
    {
        protected HttpServerTraceFlag()
        {
        }
    }

    public class HttpServerVerboseTraceFlag : HttpServerTraceFlag
    {
        public HttpServerVerboseTraceFlag()
        {
        }
    }

    public class HttpServerSummaryTraceFlag : HttpServerTraceFlag
    {
        public HttpServerSummaryTraceFlag()
        {
        }
    }

    public class HttpServerWarningsTraceFlag : HttpServerTraceFlag
    {
        public HttpServerWarningsTraceFlag()
        {
        }
    }

    // Trace output.

    public class HttpServerHeadersTraceFlag : HttpServerTraceFlag
    {
        public HttpServerHeadersTraceFlag()
        {
        }
    }

    public class HttpServerContextTraceFlag : HttpServerTraceFlag
    {
        public HttpServerContextTraceFlag()
        {
        }
    }

    public class HttpServerCertificatesTraceFlag : HttpServerTraceFlag
    {
        public HttpServerCertificatesTraceFlag()
        {
        }
    }

    /// <summary>
    /// Derives from object, as do the IO, State and HttpResponse flags below, so none of them is an
    /// HttpServerTraceFlag.
    /// </summary>
    public class HttpServerDataTraceFlag
    {
        public HttpServerDataTraceFlag()
        {
        }
    }

    public class HttpServerIOTraceFlag
    {
        public HttpServerIOTraceFlag()
        {
        }
    }

    public class HttpServerStateTraceFlag
    {
        public HttpServerStateTraceFlag()
        {
        }
    }

    // Other flags.

    public class HttpServerEventsTraceFlag : HttpServerTraceFlag
    {
        public HttpServerEventsTraceFlag()
        {
        }
    }

    // Context flags.

    public class HttpContextEventsTraceFlag : HttpServerTraceFlag
    {
        public HttpContextEventsTraceFlag()
        {
        }
    }

    public class HttpContextStateTraceFlag : HttpServerTraceFlag
    {
        public HttpContextStateTraceFlag()
        {
        }
    }

    // HttpResponse flags.

    public class HttpResponseEventsTraceFlag
    {
        public HttpResponseEventsTraceFlag()
        {
        }
    }

    public class HttpResponseStateTraceFlag
    {
        public HttpResponseStateTraceFlag()
        {
        }
    }

    // WebSocketProtocol flags.

    public class WebSocketProtocolTraceFlag
    {
        public WebSocketProtocolTraceFlag()
        {
        }
    }

    public class WebSocketProtocolVerboseTraceFlag : WebSocketProtocolTraceFlag
    {
        public WebSocketProtocolVerboseTraceFlag()
        {
        }
    }

    public class WebSocketProtocolStateTraceFlag : WebSocketProtocolTraceFlag
    {
        public WebSocketProtocolStateTraceFlag()
        {
        }
    }

    public class WebSocketProtocolEventsTraceFlag : WebSocketProtocolTraceFlag
    {
        public WebSocketProtocolEventsTraceFlag()
        {
        }
    }

    public class WebSocketProtocolIOTraceFlag : WebSocketProtocolTraceFlag
    {
        public WebSocketProtocolIOTraceFlag()
        {
        }
    }

    public class WebSocketProtocolLowIOTraceFlag : WebSocketProtocolTraceFlag
    {
        public WebSocketProtocolLowIOTraceFlag()
        {
        }
    }

    // WebSocketClient flags.

    public class WebSocketClientIOTraceFlag
    {
        /// <summary>
        /// Turns on ClientWebSocket's per-frame traces of opcode and payload length; it or the
        /// setup flag also turns on the send, receive and connect-failure warnings.
        /// </summary>
        public WebSocketClientIOTraceFlag()
        {
        }
    }

    public class WebSocketClientLowIOTraceFlag
    {
        /// <summary>
        /// Turns on hex dumps of raw network bytes read and written, and the warning when a close
        /// frame arrives.
        /// </summary>
        public WebSocketClientLowIOTraceFlag()
        {
        }
    }

    public class WebSocketClientSetupTraceFlag
    {
        /// <summary>
        /// Turns on state-change, connect and handshake traces and the connection established,
        /// closed or failed summary log.
        /// </summary>
        public WebSocketClientSetupTraceFlag()
        {
        }
    }
}
