/*
 * Message-only exception deriving straight from Exception, not StorageException.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class StorageLocatorPendingException : Exception
    {
        public StorageLocatorPendingException(string message) : base(message) { }
    }
}
