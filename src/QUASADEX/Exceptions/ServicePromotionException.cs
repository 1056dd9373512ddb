/*
 * Plain Exception subtype that carries a message and an optional inner exception, which defaults
 * to null.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class ServicePromotionException : Exception
    {
        public ServicePromotionException(string message, Exception inner = null)
			: base(message, inner)
        { }
    }
}
