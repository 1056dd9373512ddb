/*
 * Derives from StorageException and forwards its message and optional inner exception.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class StorageQuotaException : StorageException
    {
        public StorageQuotaException(string message, Exception inner = null) : base(message, inner) { }
    }
}
