/*
 * Message-only exception implementing IGeneralException; it is not a TrustException subtype.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class TrustListTimeoutException : Exception, IGeneralException
    {
        public TrustListTimeoutException(string message) : base(message) {}
    }
}
