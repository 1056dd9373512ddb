/*
 * Exception subtype that carries only a message, with no extra data.
 */
using System;

namespace Cube.Exceptions
{
    public class SegmentLimitExceededException : Exception
    {
        public SegmentLimitExceededException(string message) : base(message) { }
    }
}
