/*
 * CubeException subtype that also keeps the response text, if one is given; Code stays Unspecified
 * because the constructor passes no code.
 */
using System;

using DRATAVEL.Exceptions.Abstract;

namespace DRATAVEL.Exceptions
{
    public class CubeClientException : CubeException
    {
        public string ResponseText { get; }

        public CubeClientException(string message, Exception inner = null, string responsetext = null)
            : base(message, inner)
        {
            ResponseText = responsetext;
        }
    }
}
