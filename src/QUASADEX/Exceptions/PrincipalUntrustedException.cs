/*
 * TrustException subtype whose optional inner exception defaults to null and is forwarded through
 * TrustException's two-argument constructor.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class PrincipalUntrustedException : TrustException
    {
        public PrincipalUntrustedException(string message, Exception inner = null)
            : base (message, inner)
        {}
    }
}
