/*
 * Derives from StorageException and also lists IGeneralException, which the base already
 * implements; the inner exception is optional.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class StorageOfflineException : StorageException, IGeneralException
    {
        public StorageOfflineException(string message, Exception inner = null) : base(message, inner) { }
    }
}
