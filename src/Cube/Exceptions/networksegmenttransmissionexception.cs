using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown by a message descriptor when one of its message segments
    /// failed to transmit for unknown reasons.
    /// </summary>
    public class NetworkSegmentTransmissionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkSegmentTransmissionException class.
        /// </summary>
        public NetworkSegmentTransmissionException(string message)
            :base(message)
        {
        }
    }
}
