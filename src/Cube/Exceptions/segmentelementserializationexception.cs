using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Serialization error at the level of segment elements, i.e. the portion of object below the message.
    /// </summary>
    public class SegmentElementSerializationException : Exception
    {
        /// <summary>
        /// Only the message is kept, with no inner exception.
        /// </summary>
        public SegmentElementSerializationException(string message) : base(message)
        {
        }
    }
}
