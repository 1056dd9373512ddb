/*
 * Plain Exception subtype built from a message alone.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class TestCaptureExistsException : Exception
    {
        public TestCaptureExistsException(string message) : base(message) { }
    }
}
