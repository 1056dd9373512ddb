/*
 * Derives from Exception, not StorageException, so a catch for StorageException does not catch it;
 * it implements IGeneralException.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class StorageReadException : Exception, IGeneralException
    {
        public StorageReadException(string message, Exception inner = null) : base(message, inner) { }
    }
}
