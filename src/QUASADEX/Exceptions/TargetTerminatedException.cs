/*
 * Message-only exception, so its InnerException is never set.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class TargetTerminatedException : Exception
    {
        public TargetTerminatedException(string message) : base(message) { }
    }
}
