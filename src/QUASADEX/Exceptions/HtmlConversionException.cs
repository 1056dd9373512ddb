/*
 * Collects several errors under one message through AggregateException; a null errors collection
 * makes that base throw ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Exceptions
{
    public class HtmlConversionException : AggregateException
    {
        public HtmlConversionException( string message, IEnumerable<Exception> errors )
            : base( message, errors )
        {
        }

    }
}
