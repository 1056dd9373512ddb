/*
 * Declares a family of empty trace flag classes under one abstract base for socket proxy tracing.
 * They carry no state, and each type serves only as a distinct identity, in the way
 * ServicePublisher passes its flag types to ClassTrace.IsTraceEnabled.
 */
using Common;

namespace BRIVOTEC.Diagnostics
{
    public abstract class SocketProxyTraceFlag
    {

        protected SocketProxyTraceFlag()
        {
        }

    }

    /// <summary>
    /// The events and state flags are internal to the assembly; the rest are public.
    /// </summary>
    class SocketProxyEventsTraceFlag : SocketProxyTraceFlag
    {
        public SocketProxyEventsTraceFlag()
        {
        }
    }

    class SocketProxyStateTraceFlag : SocketProxyTraceFlag
    {
        public SocketProxyStateTraceFlag()
        {
        }
    }

    public class SocketProxyIOTraceFlag : SocketProxyTraceFlag
    {
        public SocketProxyIOTraceFlag()
        {
        }
    }

    public class SocketProxyMessageTraceFlag : SocketProxyTraceFlag
    {
        public SocketProxyMessageTraceFlag()
        {
        }
    }


    public class SocketProxyClientTraceFlag : SocketProxyTraceFlag
    {
        public SocketProxyClientTraceFlag()
        {
        }
    }

    public class SocketProxyClientIOTraceFlag : SocketProxyTraceFlag
    {
        public SocketProxyClientIOTraceFlag()
        {
        }
    }

    public class SocketProxyWarningsTraceFlag : SocketProxyTraceFlag
    {
        public SocketProxyWarningsTraceFlag()
        {
        }
    }

}
