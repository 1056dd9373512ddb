/*
 * StorageException subtype, so a catch for StorageException or a test for IGeneralException also
 * matches it.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class StorageAcquisitionException : StorageException
    {
        public StorageAcquisitionException(string message, Exception inner = null) : base(message, inner) { }
    }
}
