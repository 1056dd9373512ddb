using Cube.Interface.Network;
using Cube.Interface.Consensus;

namespace Cube.Interface.Certificates
{
    /* ---------------------------------------------------------------------- */
    ///
    /// NodeStatusEventHandlerEventArgs
    ///
    /// <summary>
    /// Event handler arguments.
    /// </summary>
    ///
    /* ---------------------------------------------------------------------- */
    public class NodeStatusEventHandlerEventArgs
    {
        /* ------------------------------------------------------------------ */
        ///
        /// NodeStatusEventHandlerEventArgs
        ///
        /// <summary>
        /// Initializes a new instance of the NodeStatusEventHandlerEventArgs
        /// class with the specified parameters.
        /// </summary>
        ///
        /// <param name="lna">logical network address</param>
        ///
        /// <param name="message">status message</param>
        ///
        /* ------------------------------------------------------------------ */
        public NodeStatusEventHandlerEventArgs(Address lna, IStatusMessage message)
        {
            Message = message;
            // Both fields are readonly, so the source address and message are fixed once the
            // instance is built.
            Address = lna;
        }

        /// <summary>
        /// Source address.
        /// </summary>
        public readonly Address Address;

        /// <summary>
        /// Contents of the status message.
        /// </summary>
        public readonly IStatusMessage Message;
    }
}
