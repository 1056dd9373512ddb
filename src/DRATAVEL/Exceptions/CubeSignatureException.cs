/*
 * CubeException subtype whose Code is always BadSignature, with a message and an optional inner
 * exception.
 */
using System;

using DRATAVEL.Data;
using DRATAVEL.Exceptions.Abstract;

namespace DRATAVEL.Exceptions
{
    public class CubeSignatureException : CubeException
    {
        public CubeSignatureException(string message, Exception inner = null)
            : base(message, ErrorStatusCode.BadSignature, inner)
        {
        }
    }
}
