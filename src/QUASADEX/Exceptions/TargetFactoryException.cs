/*
 * Carries a message and an optional inner exception, and implements IGeneralException for
 * interface type checks.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class TargetFactoryException : Exception, IGeneralException
    {
        public TargetFactoryException(string message, Exception inner = null) : base(message, inner) { }
    }
}
