/*
 * Message-only exception derived straight from Exception, with no inner cause.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class SubscriberNameException : Exception
    {
        public SubscriberNameException(string message) : base(message) { }
    }
}
