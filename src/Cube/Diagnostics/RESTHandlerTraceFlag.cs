using Cube.Diagnostics;

namespace Cube.Diagnostics
{
    /// <summary>
    /// Root of the REST handler flags. Every class in this file derives from it.
    /// </summary>
    public class RESTHandlerTraceFlag { }

    public class RESTHandlerVerboseTraceFlag : RESTHandlerTraceFlag { }

    public class RESTHandlerWarningsTraceFlag : RESTHandlerTraceFlag { }

    public class RESTHandlerIOTraceFlag : RESTHandlerTraceFlag { }

    /// <summary>
    /// Traces network authentication in the bulk key transfer stack.
    /// </summary>
    public class RESTHandlerAuthenticationTraceFlag : RESTHandlerTraceFlag { }

    /// <summary>
    /// Traces second-layer reactive notifications.
    /// </summary>
    public class CubeRestHandlerNotifyTraceFlag : RESTHandlerTraceFlag { }
}
