using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown upon attempts to send messages over a servicechannel that has
    /// already been shut down
    /// </summary>
    public class NetworkChannelClosedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkChannelClosedException class.
        /// </summary>
        public NetworkChannelClosedException(string message)
            : base(message)
        {
        }
    }
}
