using System;

namespace Common.Exceptions
{
    /// <summary>
    /// Completes a waitable event that no handler took in the machine's current state.
    /// </summary>
    public class UnhandledEventException : InvalidOperationException
    {
        public UnhandledEventException(string message) : base(message)
        {
        }
    }
}
