/*
 * Empty marker classes whose types are passed to ClassTrace.IsTraceEnabled to switch ECAP trace
 * output on.
 */
using System.Diagnostics.CodeAnalysis;
using Common;

namespace Security.Diagnostics {
    [SuppressMessage("Microsoft.Design","CA1020")]
    public class ECAProtocolTraceFlag {
    }

    public class ECAProtocolIOTraceFlag:ECAProtocolTraceFlag {
     
    }
}
