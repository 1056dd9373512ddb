/*
 * Lifecycle codes for an IO context, implicitly numbered zero to two.
 */
namespace DORLERIA.Streams.Diagnostics {
    using System.Runtime.CompilerServices;

    using Common;
    using DORLERIA.Streams.IO;

    public enum IoContextStatusCode { Created, Disposed, Completed }
}
