/*
 * Carries a message and an optional inner exception, defaulting to null.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class WorkspaceObjectException : Exception
    {
        public WorkspaceObjectException(string message, Exception inner = null) : base(message, inner) { }
    }
}
