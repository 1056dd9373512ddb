/*
 * Derives from Exception, not TrustException. It implements IGeneralException and its inner
 * exception is optional, defaulting to null.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions 
{
    public class TrustUnqualifiedException : Exception, IGeneralException
    {
        public TrustUnqualifiedException(string message, Exception inner = null) : base(message, inner) { }
    }
}
