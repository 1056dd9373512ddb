/*
 * Message-only exception that implements IGeneralException, so its InnerException is always null.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class StreamPresenterSerializationException : Exception, IGeneralException
    {
        public StreamPresenterSerializationException(string message) : base(message) { }
    }
}
