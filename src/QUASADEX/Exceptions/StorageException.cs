/*
 * Serializable base for several storage exceptions here; it implements IGeneralException and takes
 * an optional inner exception defaulting to null.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    [Serializable]
    public class StorageException : Exception, IGeneralException
    {
        public StorageException(string message, Exception inner = null) : base(message, inner) { }
    }
}
